/*
 * Provides a modal editor for one account row, binding the name, type, plan-days and balance-range
 * fields to the current item of whatever data source the caller assigns. Minimum and maximum
 * balances go through currency format and parse handlers, and the soft input panel is turned on
 * and off as text boxes gain and lose focus. The OK, Cancel and Delete menu items act on
 * BindingContext[DataSource], so the dialog works on whichever row that binding manager is
 * positioned on.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using CALSANOR.BankBalance;
using CALSANOR.PocketGuid;

namespace CALSANOR.PocketBalance
{
	public class AccountDetail : Form
	{
		private object dataSource;

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox name;
		private System.Windows.Forms.Label label3;
		private Microsoft.WindowsCE.Forms.InputPanel input;
		private System.Windows.Forms.MainMenu menu;
		private System.Windows.Forms.MenuItem okMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem itemMenu;
		private System.Windows.Forms.MenuItem deleteMenu;
		private System.Windows.Forms.MenuItem cancelMenu;
		private System.Windows.Forms.TextBox plan;
		private System.Windows.Forms.TextBox maxBalance;
		private System.Windows.Forms.TextBox minBalance;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox type;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label1;

		public AccountDetail()
		{
			InitializeComponent();
		}

		public object DataSource
		{
			get
			{
				return dataSource;
			}

			// Each control's bindings are cleared before new ones are added, so assigning a data
			// source again replaces the bindings instead of stacking them on the same property.
			// The combo's item list is set before SelectedValue is bound, so the bound value can
			// be matched to an item.
			set
			{
				dataSource = value;
				name.DataBindings.Clear();
				name.DataBindings.Add("Text", dataSource, "Name");
				type.DataBindings.Clear();
				type.DataSource = Types;
				type.DataBindings.Add("SelectedValue", dataSource, "type");
				plan.DataBindings.Clear();
				plan.DataBindings.Add("Text", dataSource, "projectedDays");
				minBalance.DataBindings.Clear();
				Binding b = minBalance.DataBindings.Add("Text", dataSource, "minBalance");
				b.Format += new ConvertEventHandler(AmountFormat);
				b.Parse += new ConvertEventHandler(AmountParse);
				maxBalance.DataBindings.Clear();
				b = maxBalance.DataBindings.Add("Text", dataSource, "maxBalance");
				b.Format += new ConvertEventHandler(AmountFormat);
				b.Parse += new ConvertEventHandler(AmountParse);
			}
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label2 = new System.Windows.Forms.Label();
			this.name = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.plan = new System.Windows.Forms.TextBox();
			this.maxBalance = new System.Windows.Forms.TextBox();
			this.minBalance = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.type = new System.Windows.Forms.ComboBox();
			this.input = new Microsoft.WindowsCE.Forms.InputPanel();
			this.menu = new System.Windows.Forms.MainMenu();
			this.okMenu = new System.Windows.Forms.MenuItem();
			this.itemMenu = new System.Windows.Forms.MenuItem();
			this.deleteMenu = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.cancelMenu = new System.Windows.Forms.MenuItem();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 12);
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.Text = "Name";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// name
			// 
			this.name.Location = new System.Drawing.Point(56, 8);
			this.name.Size = new System.Drawing.Size(176, 20);
			this.name.Text = "";
			this.name.LostFocus += new System.EventHandler(LostFocusSIP);
			this.name.GotFocus += new System.EventHandler(GotFocusSIP);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(24, 60);
			this.label3.Size = new System.Drawing.Size(28, 16);
			this.label3.Text = "Plan";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// plan
			// 
			this.plan.Location = new System.Drawing.Point(56, 56);
			this.plan.Size = new System.Drawing.Size(148, 20);
			this.plan.Text = "";
			this.plan.LostFocus += new System.EventHandler(LostFocusSIP);
			this.plan.GotFocus += new System.EventHandler(GotFocusSIP);
			// 
			// maxBalance
			// 
			this.maxBalance.Location = new System.Drawing.Point(156, 96);
			this.maxBalance.Size = new System.Drawing.Size(80, 20);
			this.maxBalance.Text = "";
			this.maxBalance.LostFocus += new System.EventHandler(LostFocusSIP);
			this.maxBalance.GotFocus += new System.EventHandler(GotFocusSIP);
			// 
			// minBalance
			// 
			this.minBalance.Location = new System.Drawing.Point(56, 96);
			this.minBalance.Size = new System.Drawing.Size(80, 20);
			this.minBalance.Text = "";
			this.minBalance.LostFocus += new System.EventHandler(LostFocusSIP);
			this.minBalance.GotFocus += new System.EventHandler(GotFocusSIP);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(136, 100);
			this.label4.Size = new System.Drawing.Size(16, 16);
			this.label4.Text = "to";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(20, 36);
			this.label5.Size = new System.Drawing.Size(32, 16);
			this.label5.Text = "Type";
			this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// type
			// 
			this.type.DisplayMember = "Name";
			this.type.Location = new System.Drawing.Point(56, 32);
			this.type.Size = new System.Drawing.Size(176, 21);
			this.type.ValueMember = "Value";
			// 
			// menu
			// 
			this.menu.MenuItems.Add(this.okMenu);
			this.menu.MenuItems.Add(this.itemMenu);
			// 
			// okMenu
			// 
			this.okMenu.Text = "OK";
			this.okMenu.Click += new EventHandler(okMenu_Click);
			// 
			// itemMenu
			// 
			this.itemMenu.MenuItems.Add(this.deleteMenu);
			this.itemMenu.MenuItems.Add(this.menuItem3);
			this.itemMenu.MenuItems.Add(this.cancelMenu);
			this.itemMenu.Text = "Edit";
			// 
			// deleteMenu
			// 
			this.deleteMenu.Text = "Delete";
			this.deleteMenu.Click += new EventHandler(deleteMenu_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// cancelMenu
			// 
			this.cancelMenu.Text = "Cancel";
			this.cancelMenu.Click += new EventHandler(cancelMenu_Click);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(208, 60);
			this.label6.Size = new System.Drawing.Size(28, 16);
			this.label6.Text = "days";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(24, 100);
			this.label7.Size = new System.Drawing.Size(28, 16);
			this.label7.Text = "from";
			this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 84);
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.Text = "Balance";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// AccountDetail
			// 
            this.Controls.Add(this.label1);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.type);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.minBalance);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.maxBalance);
			this.Controls.Add(this.plan);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.name);
			this.Controls.Add(this.label2);
			this.Menu = this.menu;
			this.Text = "Account";
			this.Load += new System.EventHandler(AccountDetail_Load);
		}

		/// <summary>
		/// A new array is built on every read. Checking maps to DBNull, so a row with a null type
		/// shows as Checking, and picking Checking stores null.
		/// </summary>
		protected NameValue[] Types
		{
			get
			{
				NameValue[] values = new NameValue[5];
				values[0] = new NameValue("Current", "Current");
				values[1] = new NameValue("Savings", "Savings");
				values[2] = new NameValue("Credit", "Credit");
				values[3] = new NameValue("Loan", "Loan");
				values[4] = new NameValue("Checking", DBNull.Value);
				return values;
			}
		}

		/// <summary>
		/// Only decimals are converted, using the current culture's currency format; for example,
		/// 12.5 becomes "$12.50" under US settings. Any other value, such as DBNull, passes through
		/// unchanged.
		/// </summary>
		public static void AmountFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is decimal)
			{
				e.Value = ((decimal) e.Value).ToString("c");
			}
		}

		/// <summary>
		/// An empty string becomes DBNull, and "$1,234.50" parses to 1234.50 with currency style.
		/// If parsing throws, a message is shown and e.Value is left as the entered string.
		/// </summary>
		public static void AmountParse(object sender, ConvertEventArgs e)
		{
			try
			{
				if (e.Value is string)
				{
					e.Value = ((string) e.Value).Length == 0 ? (object) DBNull.Value : decimal.Parse((string) e.Value, System.Globalization.NumberStyles.Currency);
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
				e.Value = ((DateTime) e.Value).ToShortDateString();
			}
		}

		public static void DateParse(object sender, ConvertEventArgs e)
		{
			try
			{
				if (e.Value is string)
				{
					// Date drops the time of day, so "3/4 14:30" is stored as midnight of that
					// day.
					e.Value = DateTime.Parse((string) e.Value).Date;
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Please enter a valid date");
			}
		}

		private void GotFocusSIP(object sender, EventArgs e)
		{
			if (!input.Enabled)
			{
				input.Enabled = true;
			}
		}
		private void LostFocusSIP(object sender, EventArgs e)
		{
			if (input.Enabled)
			{
				input.Enabled = false;
			}
		}

		private void okMenu_Click(object sender, EventArgs e)
		{
			// The dialog does not end the row edit here. The caller checks for OK and calls
			// EndEdit itself.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void cancelMenu_Click(object sender, EventArgs e)
		{
			// Discards the pending edit on the current row before closing.
			BindingContext[DataSource].CancelCurrentEdit();
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void deleteMenu_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.None;
			// The row is captured before the edit is cancelled. Cancelling a freshly added row
			// detaches it, and a detached row is not deleted. The caller detects a deletion from
			// the row state rather than from the dialog result.
			DataRowView row = (DataRowView) BindingContext[DataSource].Current;
			BindingContext[DataSource].CancelCurrentEdit();
			if (row.Row.RowState != DataRowState.Detached) row.Delete();
			Close();
		}

		private void AccountDetail_Load(object sender, EventArgs e)
		{
			name.Focus();
		}
	}
}
