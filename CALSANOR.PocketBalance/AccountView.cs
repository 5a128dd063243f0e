/*
 * Acts as the main accounts window. A worker thread loads an AccountGroup from an XML file, or
 * sample data if the file is missing, and then Invoke switches back to the UI thread to bind the
 * account combo. Each account gets an AccountViewDetail control that is created on first use,
 * cached by account ID and kept in the detail panel, with only the selected account's control
 * visible. Settings and new-account editing share one AccountDetail dialog that uses this form's
 * BindingContext. After each edit, the group's change handling accepts the changes and rewrites
 * the XML file.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Specialized;

using CALSANOR.BankBalance;
using CALSANOR.PocketGuid;

namespace CALSANOR.PocketBalance
{
	/// <summary>
	/// Accounts form
	/// </summary>
	public class AccountView : Form
	{
		readonly private static string filename = "BankBalData.xml";

		private AccountGroup group;
		private Account account = null;

		private MainMenu menu;
		private MenuItem newMenu;
		private MenuItem newAccount;
		private MenuItem newTransaction;
		private MenuItem newRecurring;
		private Label accountLabel;
		private ComboBox accountList;
		private Label loadingLabel;
		private DateTime start = DateTime.Now;
		private MenuItem accountMenu;
		private MenuItem settingsMenu;
		private Panel detailPanel;

		private AccountDetail detailForm = null;

		/// <summary>
		/// Maps an account ID string to its AccountViewDetail control.
		/// </summary>
		private HybridDictionary accountControls = new HybridDictionary();

		public AccountView(DateTime start)
		{
			InitializeComponent();
			this.start = start;
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			Application.Run(new AccountView(DateTime.Now));
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.menu = new System.Windows.Forms.MainMenu();
			this.newMenu = new System.Windows.Forms.MenuItem();
			this.newAccount = new System.Windows.Forms.MenuItem();
			this.newTransaction = new System.Windows.Forms.MenuItem();
			this.newRecurring = new System.Windows.Forms.MenuItem();
			this.accountMenu = new System.Windows.Forms.MenuItem();
			this.settingsMenu = new System.Windows.Forms.MenuItem();
			this.accountList = new System.Windows.Forms.ComboBox();
			this.accountLabel = new System.Windows.Forms.Label();
			this.detailPanel = new System.Windows.Forms.Panel();
			this.loadingLabel = new System.Windows.Forms.Label();
			// 
			// menu
			// 
			this.menu.MenuItems.Add(this.newMenu);
			this.menu.MenuItems.Add(this.accountMenu);
			// 
			// newMenu
			// 
			this.newMenu.MenuItems.Add(this.newAccount);
			this.newMenu.MenuItems.Add(this.newTransaction);
			this.newMenu.MenuItems.Add(this.newRecurring);
			this.newMenu.Text = "New";
			// 
			// newAccount
			// 
			this.newAccount.Text = "Account";
			this.newAccount.Click += new EventHandler(newAccount_Click);
			// 
			// newTransaction
			// 
			this.newTransaction.Text = "Transaction";
			this.newTransaction.Click += new EventHandler(newTransaction_Click);
			// 
			// newRecurring
			// 
			this.newRecurring.Text = "Recurring";
			this.newRecurring.Click += new EventHandler(newRecurring_Click);
			// 
			// accountMenu
			// 
			this.accountMenu.MenuItems.Add(this.settingsMenu);
			this.accountMenu.Text = "Account";
			this.settingsMenu.Text = "Settings";
			this.settingsMenu.Click += new EventHandler(settingsMenu_Click);
			// 
			// accountList
			// 
			this.accountList.DisplayMember = "Name";
			this.accountList.Enabled = false;
			this.accountList.Location = new System.Drawing.Point(56, 4);
			this.accountList.Size = new System.Drawing.Size(180, 21);
			this.accountList.ValueMember = "id";
			// 
			// accountLabel
			// 
			this.accountLabel.Location = new System.Drawing.Point(4, 8);
			this.accountLabel.Size = new System.Drawing.Size(48, 12);
			this.accountLabel.Text = "Account";
			this.accountLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// detailPanel
			// 
			this.detailPanel.Controls.Add(this.loadingLabel);
			this.detailPanel.Location = new System.Drawing.Point(0, 26);
			this.detailPanel.Size = new System.Drawing.Size(240, 243);
			// 
			// loadingLabel
			// 
			this.loadingLabel.Location = new System.Drawing.Point(92, 113);
			this.loadingLabel.Size = new System.Drawing.Size(56, 16);
			this.loadingLabel.Text = "Loading...";
			this.loadingLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// AccountView
			// 
			this.Controls.Add(this.accountLabel);
			this.Controls.Add(this.accountList);
			this.Controls.Add(this.detailPanel);
			this.ClientSize = new System.Drawing.Size(240, 269);
			this.Menu = this.menu;
			this.Text = "Accounts";
			this.Load += new EventHandler(OnLoad);
		}
		#endregion

		public AccountViewDetail GetAccountDetail(Account account)
		{
			// On a cache miss, the loading label is shown and repainted before the slow build. The
			// new control is sized to the panel, hidden, registered in the cache and added to the
			// panel before DataBind runs.
			AccountViewDetail ctrl = (AccountViewDetail)accountControls[account.ID];
			if (ctrl == null)
			{
				loadingLabel.Visible = true;
				Application.DoEvents();
				ctrl = new AccountViewDetail();
				ctrl.Size = detailPanel.Size;
				ctrl.Account = account;
				ctrl.Visible = false;
				accountControls.Add(account.ID, ctrl);
				detailPanel.Controls.Add(ctrl);
				ctrl.DataBind();
				loadingLabel.Visible = false;
				Application.DoEvents();
			}

			return ctrl;
		}

		private delegate void LoadHandler();

		private void LoadData()
		{
			// This runs on the loader thread. A missing file falls back to sample data, and any
			// other read error is not caught here.
			group = new AccountGroup();

			try
			{
				group.ReadXml(filename);
			}
			catch (FileNotFoundException)
			{
				group.LoadSample();
			}

			group.Changed += new EventHandler(OnChanged);
			group.OnChanged(true);

			// Invoke runs OnDataLoaded on the UI thread, because the controls belong to that
			// thread.
			Invoke(new EventHandler(OnDataLoaded));
		}

		private void OnDataLoaded(object sender, EventArgs e)
		{
			accountList.DataSource = group.Accounts;
			accountList.Enabled = true;
			BindingContext[accountList.DataSource].PositionChanged += new EventHandler(AccountPositionChanged);
			// The handler is called once by hand to show the first account, because it was
			// attached only after the DataSource was set.
			AccountPositionChanged(this, EventArgs.Empty);
		}

		private void OnChanged(object sender, EventArgs e)
		{
			Application.DoEvents();
			try
			{
				// Changes are accepted before writing. Any failure is reported in a message box
				// and not rethrown.
				group.AcceptChanges();
				group.WriteXml(filename);
			}
			catch(Exception expt)
			{
				MessageBox.Show(expt.Message);
			}
		}

		private void OnLoad(object sender, EventArgs e)
		{
			// perform data loading in a thread
			Thread loader = new Thread(new ThreadStart(LoadData));
			loader.Start();
		}

		private void newTransaction_Click(object sender, EventArgs e)
		{
			// Does nothing until an account has been selected.
			if (account == null) return;
			GetAccountDetail(account).AddTransaction();
		}

		private void newRecurring_Click(object sender, EventArgs e)
		{
			if (account == null) return;
			GetAccountDetail(account).AddRecurring();
		}

		/// <summary>
		/// Transfer and Link share one colour, and any type not listed falls to red.
		/// </summary>
		public static Color TransactionColor(Transaction transaction)
		{
			switch(transaction.Type)
			{
				case TransactionType.Recurring:
					return Color.SteelBlue;
				case TransactionType.Balance:
					return Color.Silver;
				case TransactionType.Transfer:
				case TransactionType.Link:
					return Color.SeaGreen;
				case TransactionType.Payment:
					return Color.Salmon;
				default:
					return Color.Red;
			}
		}

		private AccountDetail DetailForm
		{
			get
			{
				if (detailForm == null)
				{
					detailForm = new AccountDetail();
					// Sharing this form's BindingContext means the dialog edits the same row the
					// combo has selected.
					detailForm.BindingContext = BindingContext;
					detailForm.DataSource = accountList.DataSource;
				}
				return detailForm;
			}
		}

		private void settingsMenu_Click(object sender, EventArgs e)
		{
			if (accountList.DataSource == null) return;
			DataRowView r = (DataRowView) BindingContext[accountList.DataSource].Current;
			// The ID is captured before the dialog runs, so the cached control can still be found
			// if the row is deleted.
			string acctid = account == null ? null : account.ID;
			r.BeginEdit();
			if (DetailForm.ShowDialog() == DialogResult.OK)
			{
				r.EndEdit();
			}
			// After a delete, the cached control is removed, and the position handler runs again
			// to show the account that is now current.
			if (r.Row.RowState == DataRowState.Deleted)
			{
				Control c = (Control)accountControls[acctid];
				if (c != null)
				{
					detailPanel.Controls.Remove(c);
					accountControls.Remove(acctid);
				}

				account = null;
				AccountPositionChanged(sender, e);
			}

			group.OnChanged(true);
			Invalidate();
		}

		private void newAccount_Click(object sender, EventArgs e)
		{
			if (accountList.DataSource == null) return;
			// AddNew moves to the new row, which gets its ID before the dialog opens. If the
			// dialog is cancelled, its CancelCurrentEdit discards the new row.
			BindingContext[accountList.DataSource].AddNew();
			DataRowView r = (DataRowView) BindingContext[accountList.DataSource].Current;
			r["id"] = PocketGuid.PocketGuid.NewGuid();
			if (DetailForm.ShowDialog() == DialogResult.OK)
			{
				r.EndEdit();
			}

			group.OnChanged(true);
			Invalidate();
		}

		private void AccountPositionChanged(object sender, EventArgs e)
		{
			DataRowView r = (DataRowView) BindingContext[accountList.DataSource].Current;
			// Acts only when the current row has a string ID that differs from the shown account,
			// so rows with no ID yet are skipped. The old control is hidden before the new one is
			// shown.
			if (r["id"] is string && (account == null || account.ID != (string) r["id"]))
			{
				if (account != null)
				{
					GetAccountDetail(account).Visible = false;
				}
				Application.DoEvents();
				account = new Account(group, r);
				AccountViewDetail ctrl = GetAccountDetail(account);
				ctrl.Visible = true;
				Application.DoEvents();
				ctrl.EnsureSelectionVisible();
			}
		}

		private void AccountChanged(object sender, EventArgs e)
		{
			// Saves through the group's change handling and repaints, in the same way the menu
			// handlers do.
			group.OnChanged(true);
			Invalidate();
		}
	}
}
