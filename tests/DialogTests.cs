/*
 * Drives a real AccountView through the WinForms message loop, as a user would. Answer and
 * AnswerMessages hook Application.Idle, so a modal dialog opened by a menu click is handled inside
 * its own loop. The answer must therefore be hooked before the click that opens the dialog. Type
 * focuses a bound control and lets focus events arrive before setting its value, and Menu clicks
 * items by their text. Each test starts a view through ViewTests.Start and checks results by
 * rereading BankBalData.xml with Saved, so the assertions see what the program wrote to disk.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CALSANOR.BankBalance;
using CALSANOR.PocketBalance;
using CALSANOR.PocketControls;
using Xunit;

public class DialogTests
{
	// Answers the next dialog of type T that the program shows, as a user would.
	internal static EventHandler Answer<T>(Action<T> answer) where T : Form
	{
		// idle is declared first so the delegate can unhook itself. It unhooks before answering,
		// so a dialog opened by the answer is not answered again by this handler.
		EventHandler idle = null;
		idle = delegate
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f is T && f.Visible)
				{
					Application.Idle -= idle;
					answer((T) f);
					return;
				}
			}
		};
		Application.Idle += idle;
		// Returned so a caller can unhook it when the dialog is expected never to open.
		return idle;
	}

	// Answers the program's message boxes with OK, keeping what they said.
	static EventHandler AnswerMessages(System.Collections.Generic.List<string> said)
	{
		// Unlike Answer, this handler stays hooked and closes every visible message box until the
		// caller removes it.
		EventHandler idle = delegate
		{
			foreach (Form f in Application.OpenForms)
			{
				// Matched by type name, and read by reflection through non-public fields. Every
				// string field is recorded, so the list may hold more than the message text.
				if (f.GetType().Name == "MessageBoxForm" && f.Visible)
				{
					foreach (FieldInfo field in f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
						if (field.FieldType == typeof(string)) said.Add((string) field.GetValue(f));
					f.Close();
					return;
				}
			}
		};
		Application.Idle += idle;
		return idle;
	}

	/// <summary>
	/// Searches only the form's direct children and matches the bound field case-insensitively;
	/// returns null when nothing matches.
	/// </summary>
	static Control Bound(Form form, string field)
	{
		foreach (Control c in form.Controls)
			foreach (Binding b in c.DataBindings)
				if (string.Compare(b.BindingMemberInfo.BindingField, field, true) == 0) return c;
		return null;
	}

	// Types into the field's box as a user would: focus moves there first.
	static void Type(Form form, string field, string text)
	{
		Control box = Bound(form, field);
		box.Focus();
		Settle();
		// A combo box is set through SelectedValue, so text must be the bound value rather than
		// the shown item.
		if (box is ComboBox) ((ComboBox) box).SelectedValue = text;
		else box.Text = text;
	}

	// Lets the display's focus events arrive, as they do between a user's click and typing.
	static void Settle()
	{
		// Pumps messages for 150 ms rather than once, so focus messages posted during that time
		// are handled too.
		DateTime until = DateTime.Now.AddMilliseconds(150);
		while (DateTime.Now < until) Application.DoEvents();
	}

	// Clicks the menu item; a dialog that lacks it is cancelled.
	internal static void Menu(Form form, string top, string item)
	{
		foreach (MenuItem m in form.Menu.MenuItems)
		{
			if (m.Text != top) continue;
			// With item null, the top-level item itself is clicked, as for a dialog's OK.
			if (item == null)
			{
				m.PerformClick();
				return;
			}
			foreach (MenuItem i in m.MenuItems)
			{
				if (i.Text == item)
				{
					i.PerformClick();
					return;
				}
			}
		}
		// Reached only when no item matched. Setting DialogResult ends a modal dialog, so the
		// dialog still closes.
		form.DialogResult = DialogResult.Cancel;
	}

	internal static void Mouse(Control control, string method, MouseButtons button, int y)
	{
		// Calls the protected mouse handler by reflection with one click at x 10, so no real
		// pointer input is needed.
		typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(button, 1, 10, y, 0) });
	}

	internal static DataTable Saved()
	{
		AccountGroup saved = new AccountGroup();
		// Reads the file from the current directory, which Start sets to the test's own folder.
		saved.ReadXml("BankBalData.xml");
		return saved.Tables["Transaction"];
	}

	static DataRow SavedTransaction(string name)
	{
		DataRow[] rows = Saved().Select("Name='" + name + "'");
		return rows.Length > 0 ? rows[0] : null;
	}

	// New > Transaction, answered with the type, date, name and the amount or balance box.
	static void AddTransaction(AccountView view, string type, DateTime date, string name, string field, string value)
	{
		// Hooked first because the menu click below blocks until the dialog closes.
		Answer<TransactionDetail>(delegate(TransactionDetail dialog)
		{
			Type(dialog, "type", type);
			Type(dialog, "Date", date.ToShortDateString());
			Type(dialog, "Name", name);
			Type(dialog, field, value);
			Menu(dialog, "OK", null);
		});
		Menu(view, "New", "Transaction");
	}

	// Taps a row of the list, as the stylus or the left button does.
	static void Tap(DetailList list, int row)
	{
		// y is one pixel inside the row's top edge, so the press lands on that row.
		Mouse(list, "OnMouseDown", MouseButtons.Left, row * list.RowHeight + 1);
		Mouse(list, "OnMouseUp", MouseButtons.Left, row * list.RowHeight + 1);
	}

	[Fact]
	public void NewTransactionIsAddedRecalculatedAndSaved()
	{
		AccountView view = ViewTests.Start();
		DateTime date = DateTime.Now.Date.AddDays(2);
		AddTransaction(view, "Payment", date, "Books", "Amount", "-30");

		DataRow books = SavedTransaction("Books");
		Assert.Equal(-30m, books["Amount"]);
		Assert.Equal(date, books["Date"]);
		// The saved Balance must equal GetBalance on that date less the 30 paid.
		Assert.Equal(ViewTests.Shown(view).Account.GetBalance(date) - 30m, books["Balance"]);

		System.Collections.Generic.List<string> said = new System.Collections.Generic.List<string>();
		// Any message box shown while the Balance row is entered is recorded, and the list must
		// stay empty.
		EventHandler messages = AnswerMessages(said);
		AddTransaction(view, "Balance", date, "Count", "Balance", "2000");
		Application.Idle -= messages;
		DataRow count = SavedTransaction("Count");
		DataView rows = ViewTests.Shown(view).Account.Transactions;
		int i = 0;
		while (!rows[i]["id"].Equals(count["id"])) i++;
		Assert.Equal(2000m, count["Balance"]);
		Assert.Equal(2000m - (decimal) rows[i - 1]["Balance"], count["Amount"]);
		Assert.Empty(said);

		int saved = Saved().Rows.Count;
		// Delete on a new transaction's dialog must leave the saved row count unchanged.
		Answer<TransactionDetail>(delegate(TransactionDetail dialog) { Menu(dialog, "Edit", "Delete"); });
		Menu(view, "New", "Transaction");
		Assert.Equal(saved, Saved().Rows.Count);
		view.Close();
	}

	[Fact]
	public void TappedTransactionIsEditedOnOkAndLeftAsItWasOnCancel()
	{
		AccountView view = ViewTests.Start();
		TransactionList list = ViewTests.Find<TransactionList>(ViewTests.Shown(view));
		// Scrolled to the top, row 1 is expected to be Groceries. After it is set to -55, its
		// balance must be 945, so it followed a balance of 1000.
		ViewTests.Find<VScrollBar>(list).Value = 0;
		Answer<TransactionDetail>(delegate(TransactionDetail dialog)
		{
			Type(dialog, "Amount", "-55");
			Menu(dialog, "OK", null);
		});
		Tap(list, 1);
		DataRow groceries = SavedTransaction("Groceries");
		Assert.Equal(-55m, groceries["Amount"]);
		Assert.Equal(945m, groceries["Balance"]);

		Answer<TransactionDetail>(delegate(TransactionDetail dialog)
		{
			Type(dialog, "Name", "Food");
			Type(dialog, "Amount", "-70");
			// Cancel after edits leaves the saved row as it was, and no row is named Food.
			Menu(dialog, "Edit", "Cancel");
		});
		Tap(list, 1);
		Assert.Equal(-55m, SavedTransaction("Groceries")["Amount"]);
		Assert.Null(SavedTransaction("Food"));
		view.Close();
	}

	[Fact]
	public void NewRecurringGeneratesItsTransactionsAndDeleteRemovesThem()
	{
		AccountView view = ViewTests.Start();
		DateTime start = DateTime.Now.Date.AddDays(1);
		bool amountGreyedForTransferBalance = false;
		// Choosing TransferBalance must disable the Amount box. The flag records this before the
		// type goes back to Payment.
		Answer<RecurringDetail>(delegate(RecurringDetail dialog)
		{
			ComboBox type = (ComboBox) Bound(dialog, "type");
			type.SelectedValue = "TransferBalance";
			amountGreyedForTransferBalance = !Bound(dialog, "Amount").Enabled;
			type.SelectedValue = "Payment";
			Type(dialog, "Name", "Gym");
			Type(dialog, "interval", "1");
			Type(dialog, "unit", "Week");
			Type(dialog, "Amount", "-20");
			Type(dialog, "start", start.ToShortDateString());
			// Answers the advanced dialog that the detail's Button opens. An End 20 days after
			// start leaves weekly rows at start, start plus 7 and start plus 14: three in all.
			Answer<RecurringAdvanced>(delegate(RecurringAdvanced advanced)
			{
				Type(advanced, "end", start.AddDays(20).ToShortDateString());
				Type(advanced, "minimum", "");
				advanced.Close();
				advanced.DialogResult = DialogResult.Cancel;
			});
			ViewTests.Find<Button>(dialog).PerformClick();
			Menu(dialog, "OK", null);
		});
		Menu(view, "New", "Recurring");
		Assert.True(amountGreyedForTransferBalance);
		DataRow[] gym = Saved().Select("Name='Gym'", "Date");
		Assert.Equal(3, gym.Length);
		Assert.Equal(start.AddDays(14), gym[2]["Date"]);
		Assert.Equal(-20m, gym[0]["Amount"]);

		RecurringList list = ViewTests.Find<RecurringList>(ViewTests.Shown(view));
		int row = 0;
		while (((DataView) list.DataSource)[row]["Name"].ToString() != "Gym") row++;
		Answer<RecurringDetail>(delegate(RecurringDetail dialog) { Menu(dialog, "Edit", "Delete"); });
		Tap(list, row);
		Assert.Empty(Saved().Select("Name='Gym'"));

		int items = Saved().DataSet.Tables["Recurring"].Rows.Count;
		Answer<RecurringDetail>(delegate(RecurringDetail dialog) { Menu(dialog, "Edit", "Delete"); });
		// Delete on a new recurring dialog must leave the saved recurring count unchanged.
		Menu(view, "New", "Recurring");
		Assert.Equal(items, Saved().DataSet.Tables["Recurring"].Rows.Count);

		bool opened = false;
		EventHandler below = Answer<RecurringDetail>(delegate(RecurringDetail dialog) { opened = true; Menu(dialog, "Edit", "Cancel"); });
		// A tap two rows past the last must open no dialog. The handler is then removed by hand,
		// because it never ran and so never unhooked itself.
		Tap(list, ((DataView) list.DataSource).Count + 2);
		Application.Idle -= below;
		Assert.False(opened);
		view.Close();
	}

	[Fact]
	public void AccountDialogAddsEditsCancelsAndDeletesAnAccount()
	{
		AccountView view = ViewTests.Start();
		System.Collections.Generic.List<string> said = new System.Collections.Generic.List<string>();
		EventHandler messages = AnswerMessages(said);
		Answer<AccountDetail>(delegate(AccountDetail dialog)
		{
			Type(dialog, "Name", "Visa");
			Type(dialog, "type", "Credit");
			Type(dialog, "projectedDays", "10");
			Type(dialog, "minBalance", "-500");
			// An empty maxBalance is expected to be saved as DBNull.
			Type(dialog, "maxBalance", "");
			Menu(dialog, "OK", null);
		});
		Menu(view, "New", "Account");
		DataRow visa = Saved().DataSet.Tables["Account"].Select("Name='Visa'")[0];
		Assert.Equal("Credit", visa["type"]);
		Assert.Equal(-500m, visa["minBalance"]);
		Assert.Equal(DBNull.Value, visa["maxBalance"]);
		Assert.Empty(said);

		ComboBox box = ViewTests.Find<ComboBox>(view);
		// Selecting Visa in the account box makes Account > Settings open that account's dialog.
		box.SelectedIndex = box.FindStringExact("Visa");
		Application.DoEvents();
		Answer<AccountDetail>(delegate(AccountDetail dialog)
		{
			Type(dialog, "Name", "Amex");
			Type(dialog, "projectedDays", "45");
			Menu(dialog, "Edit", "Cancel");
		});
		Menu(view, "Account", "Settings");
		Assert.Empty(Saved().DataSet.Tables["Account"].Select("Name='Amex'"));
		Assert.Equal(10, Saved().DataSet.Tables["Account"].Select("Name='Visa'")[0]["projectedDays"]);

		Answer<AccountDetail>(delegate(AccountDetail dialog)
		{
			Type(dialog, "Name", "Visa card");
			// An invalid minBalance raises the message. The rename must still be saved, with
			// minBalance kept at -500.
			Type(dialog, "minBalance", "12x");
			Menu(dialog, "OK", null);
		});
		Menu(view, "Account", "Settings");
		Assert.Contains("Please enter a valid amount", said);
		visa = Saved().DataSet.Tables["Account"].Select("Name='Visa card'")[0];
		Assert.Equal(-500m, visa["minBalance"]);

		Answer<AccountDetail>(delegate(AccountDetail dialog)
		{
			Menu(dialog, "Edit", "Delete");
			// Delete on a new account followed by Cancel must leave three accounts saved.
			dialog.DialogResult = DialogResult.Cancel;
		});
		Menu(view, "New", "Account");
		Assert.Equal(3, Saved().DataSet.Tables["Account"].Rows.Count);
		box.SelectedIndex = box.FindStringExact("Visa card");
		Application.DoEvents();

		// Deleting the selected account brings the saved count back to two.
		Answer<AccountDetail>(delegate(AccountDetail dialog) { Menu(dialog, "Edit", "Delete"); });
		Menu(view, "Account", "Settings");
		Assert.Equal(2, Saved().DataSet.Tables["Account"].Rows.Count);
		Application.Idle -= messages;
		view.Close();
	}
}
