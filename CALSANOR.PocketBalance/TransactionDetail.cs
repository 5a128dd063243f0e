/*
 * Edits one transaction row through data binding on a Windows CE form. Assigning DataSource
 * rebinds the type list, name, date, amount and balance. Amount and balance go through the
 * currency Format/Parse handlers and the date through the date handlers. The parse handlers here
 * catch bad input and show a message. The selected type decides whether amount or balance can be
 * edited, and a balance entry gets a default name. The soft input panel is switched on when a text
 * box gets focus and off when it loses focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Microsoft.WindowsCE.Forms;
using CALSANOR.BankBalance;

namespace CALSANOR.PocketBalance
{
	public class TransactionDetail : System.Windows.Forms.Form
	{
		/// <summary>
		/// Row the controls are bound to. The menu and type handlers look it up in BindingContext,
		/// so it must be set before the form is used.
		/// </summary>
		private object dataSource;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox name;
		private System.Windows.Forms.TextBox date;
		private System.Windows.Forms.TextBox balance;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox type;
		private Microsoft.WindowsCE.Forms.InputPanel input;
		private System.Windows.Forms.MainMenu menu;
		private System.Windows.Forms.MenuItem okMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem itemMenu;
		private System.Windows.Forms.MenuItem deleteMenu;
		private System.Windows.Forms.MenuItem cancelMenu;
		private System.Windows.Forms.Label amountLabel;
		private System.Windows.Forms.Label balanceLabel;
		private System.Windows.Forms.TextBox amount;

		public TransactionDetail()
		{
			//
			// Required for Designer support
			//
			InitializeComponent();
		}

		public object DataSource
		{
			get { return dataSource; }
			set 
			{ 
				// Stored before rebinding because BindDate and BindAmount read the DataSource
				// property.
				dataSource = value; 
				type.DataBindings.Clear();
				type.DataSource = Types;
				type.DataBindings.Add("SelectedValue", dataSource, "type");

				name.DataBindings.Clear();
				name.DataBindings.Add("Text", dataSource, "Name");

				date.DataBindings.Clear();
				date.DataBindings.Add(BindDate("Text", "Date"));
				amount.DataBindings.Clear();
				amount.DataBindings.Add(BindAmount("Text", "Amount"));
				balance.DataBindings.Clear();
				// Balance uses the same currency conversion as Amount. Its box stays disabled
				// unless the type is Balance.
				balance.DataBindings.Add(BindAmount("Text", "Balance"));
			}

		}
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.name = new System.Windows.Forms.TextBox();
			this.amountLabel = new System.Windows.Forms.Label();
			this.amount = new System.Windows.Forms.TextBox();
			this.date = new System.Windows.Forms.TextBox();
			this.balance = new System.Windows.Forms.TextBox();
			this.balanceLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.type = new System.Windows.Forms.ComboBox();
			this.input = new Microsoft.WindowsCE.Forms.InputPanel();
			this.menu = new System.Windows.Forms.MainMenu();
			this.okMenu = new System.Windows.Forms.MenuItem();
			this.itemMenu = new System.Windows.Forms.MenuItem();
			this.deleteMenu = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.cancelMenu = new System.Windows.Forms.MenuItem();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(20, 36);
			this.label1.Size = new System.Drawing.Size(32, 16);
			this.label1.Text = "Date";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 60);
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.Text = "Name";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// name
			// 
			this.name.Location = new System.Drawing.Point(56, 56);
			this.name.Size = new System.Drawing.Size(176, 20);
			this.name.Text = "";
			this.name.LostFocus += new System.EventHandler(this.LostFocusSIP);
			this.name.GotFocus += new System.EventHandler(this.GotFocusSIP);
			// 
			// amountLabel
			// 
			this.amountLabel.Location = new System.Drawing.Point(4, 84);
			this.amountLabel.Size = new System.Drawing.Size(48, 16);
			this.amountLabel.Text = "Amount";
			this.amountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// amount
			// 
			this.amount.Location = new System.Drawing.Point(56, 80);
			this.amount.Size = new System.Drawing.Size(176, 20);
			this.amount.Text = "";
			this.amount.LostFocus += new System.EventHandler(this.LostFocusSIP);
			this.amount.GotFocus += new System.EventHandler(this.GotFocusSIP);
			// 
			// date
			// 
			this.date.Location = new System.Drawing.Point(56, 32);
			this.date.Size = new System.Drawing.Size(176, 20);
			this.date.Text = "";
			this.date.LostFocus += new System.EventHandler(this.LostFocusSIP);
			this.date.GotFocus += new System.EventHandler(this.GotFocusSIP);
			// 
			// balance
			// 
			this.balance.Enabled = false;
			this.balance.Location = new System.Drawing.Point(56, 104);
			this.balance.Size = new System.Drawing.Size(176, 20);
			this.balance.Text = "";
			this.balance.LostFocus += new System.EventHandler(this.LostFocusSIP);
			this.balance.GotFocus += new System.EventHandler(this.GotFocusSIP);
			// 
			// balanceLabel
			// 
			this.balanceLabel.Enabled = false;
			this.balanceLabel.Location = new System.Drawing.Point(4, 108);
			this.balanceLabel.Size = new System.Drawing.Size(48, 16);
			this.balanceLabel.Text = "Balance";
			this.balanceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(20, 12);
			this.label5.Size = new System.Drawing.Size(32, 16);
			this.label5.Text = "Type";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// type
			// 
			this.type.DisplayMember = "Name";
			this.type.Location = new System.Drawing.Point(56, 8);
			this.type.Size = new System.Drawing.Size(176, 21);
			this.type.ValueMember = "Value";
			this.type.SelectedValueChanged += new System.EventHandler(this.type_SelectedValueChanged);
			// 
			// menu
			// 
			this.menu.MenuItems.Add(this.okMenu);
			this.menu.MenuItems.Add(this.itemMenu);
			// 
			// okMenu
			// 
			this.okMenu.Text = "OK";
			this.okMenu.Click += new System.EventHandler(this.okMenu_Click);
			// 
			// itemMenu
			// 
			this.itemMenu.MenuItems.Add(this.deleteMenu);
			this.itemMenu.MenuItems.Add(this.menuItem3);
			this.itemMenu.MenuItems.Add(this.cancelMenu);
			this.itemMenu.Text = "Edit";
			this.deleteMenu.Text = "Delete";
			this.deleteMenu.Click += new System.EventHandler(this.deleteMenu_Click);
			this.menuItem3.Text = "-";
			this.cancelMenu.Text = "Cancel";
			this.cancelMenu.Click += new System.EventHandler(this.cancelMenu_Click);
			// 
			// TransactionDetail
			// 
			this.Controls.Add(this.balance);
			this.Controls.Add(this.balanceLabel);
			this.Controls.Add(this.date);
			this.Controls.Add(this.amount);
			this.Controls.Add(this.amountLabel);
			this.Controls.Add(this.name);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.type);
			this.Controls.Add(this.label5);
			this.Menu = this.menu;
			this.Text = "Transaction";
			this.Load += new System.EventHandler(this.TransactionDetail_Load);

		}
		#endregion

		/// <summary>
		/// Value is written to the type column and drives type_SelectedValueChanged. A new array is
		/// built on each read.
		/// </summary>
		protected NameValue[] Types
		{
			get { return
						new NameValue[] {
							new NameValue("Payment", "Payment"),
							new NameValue("Transfer", "Transfer"),
							new NameValue("Balance", "Balance"),
							new NameValue("Link", "Link"),
							new NameValue("Recurring", "Recurring")}; }
		}

		private Binding BindDate(string propertyName, string dataMember)
		{
			Binding b = new Binding(propertyName, DataSource, dataMember);
			b.Format += new ConvertEventHandler(DateFormat);
			b.Parse += new ConvertEventHandler(DateParse);
			return b;
		}

		private	Binding BindAmount(string propertyName, string dataMember)
		{
			Binding b = new Binding(propertyName, DataSource, dataMember);
			b.Format += new ConvertEventHandler(AmountFormat);
			b.Parse += new ConvertEventHandler(AmountParse);
			return b;
		}

		public static void AmountFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is decimal)
			{
				e.Value = ((decimal)(e.Value)).ToString("c");
			}
		}

		/// <summary>
		/// Empty text is stored as DBNull so the amount can be cleared; otherwise "$5.00" gives
		/// 5.00 under US settings. If parsing fails, a message is shown and e.Value stays the typed
		/// string.
		/// </summary>
		public static void AmountParse(object sender, ConvertEventArgs e)
		{
			try
			{
				if (e.Value is string)
				{
					e.Value = ((string)(e.Value)).Length == 0 ? (object) DBNull.Value : decimal.Parse((string)(e.Value), System.Globalization.NumberStyles.Currency);
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Please enter a valid amount");
			}
		}

		public static void DateFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is DateTime)
			{
				e.Value = ((DateTime)(e.Value)).ToShortDateString();
			}
		}

		/// <summary>
		/// Keeps only the date part of the parsed value. On text that does not parse, including
		/// empty text, a message is shown and e.Value stays the string.
		/// </summary>
		public static void DateParse(object sender, ConvertEventArgs e)
		{
			try
			{
				if (e.Value is string)
				{
					e.Value = DateTime.Parse((string)(e.Value)).Date;
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Please enter a valid date");
			}
		}


		/// <summary>
		/// All four text boxes wire this handler and LostFocusSIP, so the panel is on while one of
		/// them has focus.
		/// </summary>
		private void GotFocusSIP(object sender, EventArgs e)
		{
			// popup screen when a textbox gets focused. 
			if (!input.Enabled)
			{
				input.Enabled = true;
			}
		}

		private void LostFocusSIP(object sender, EventArgs e)
		{
			// hide the SIP when the focus is lost
			if (input.Enabled)
			{
				input.Enabled = false;
			}
		}

		private void okMenu_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void cancelMenu_Click(object sender, EventArgs e)
		{
			// Rolls back changes made through the bindings, then closes without setting
			// DialogResult to OK.
			BindingContext[DataSource].CancelCurrentEdit();
			Close();
		}

		private void deleteMenu_Click(object sender, EventArgs e)
		{
			// Read before cancelling because cancelling a row added through AddNew and never ended
			// leaves it Detached. Delete is skipped for such a row.
			DataRowView row = (DataRowView)BindingContext[DataSource].Current;
			BindingContext[DataSource].CancelCurrentEdit();
			if (row.Row.RowState != DataRowState.Detached) row.Delete();
			Close();
		}

		private void TransactionDetail_Load(object sender, EventArgs e)
		{
			name.Focus();
		}

		/// <summary>
		/// Link and Recurring disable amount. Balance disables amount and enables balance instead.
		/// Any other value, including a non-string SelectedValue, enables amount only.
		/// </summary>
		private void type_SelectedValueChanged(object sender, EventArgs e)
		{
			bool includeAmount = true;
			bool includeBalance = false;
			string selectedValue = (type.SelectedValue is string)? (string)type.SelectedValue : "";
			switch (selectedValue)
			{
				case "Link" :
				case "Recurring":
					includeAmount = false;
					break;
 
				case "Balance" :
					// For a balance entry, a blank or non-string Name, such as DBNull on a new
					// row, is replaced by "Balance adjustment" written straight into the current
					// row.
					DataRowView drv = (DataRowView)BindingContext[DataSource].Current;
					if (!(drv["Name"] is string) || ((string) drv["Name"]).Trim().Length < 1)
					{
						drv["Name"] = "Balance adjustment";
					}
					includeAmount = false;
					includeBalance = true;
					break;
 
				default:
					break;
			}
			amount.Enabled = includeAmount;
			amountLabel.Enabled = includeAmount;
			balance.Enabled = includeBalance;
			balanceLabel.Enabled = includeBalance;
		}

		/// <summary>
		/// Reapplies the type rule when the form regains focus, so the enabled fields match the
		/// bound type.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			type_SelectedValueChanged(this, EventArgs.Empty);
		}
	}
}
