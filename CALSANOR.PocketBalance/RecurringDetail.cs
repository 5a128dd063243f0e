/*
 * Edits one recurring-entry row through data binding on a Windows CE form. Assigning DataSource
 * rebinds every control: the two combo boxes choose from fixed name/value lists, and plain text
 * boxes bind directly. The amount and date boxes use bindings whose Format and Parse handlers
 * convert between text and decimal or DateTime. The menu either accepts, cancels the current edit
 * through the shared BindingContext, or deletes the row, and then closes the form. The selected
 * type turns the amount field on or off, and the Advanced button opens a second form bound to the
 * same source and context.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using CALSANOR.BankBalance;

namespace CALSANOR.PocketBalance
{
	public class RecurringDetail : System.Windows.Forms.Form
	{
		private object dataSource;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox interval;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox name;
		private System.Windows.Forms.TextBox amount;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox lastOccurred;
		private System.Windows.Forms.TextBox startDate;
		private System.Windows.Forms.Label label5;
		private Microsoft.WindowsCE.Forms.InputPanel input;
		private System.Windows.Forms.Label amountLabel;

		public RecurringDetail()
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
				// Stored first because BindAmount and BindDate read the DataSource property when
				// they build their bindings.
				dataSource = value; 

				// Each control's bindings are cleared before new ones are added, so assigning
				// DataSource again replaces the old binding instead of adding a second one for the
				// same property.
				type.DataBindings.Clear();
				// The item list is set before SelectedValue is bound, so the stored type value can
				// be matched against an item's Value member.
				type.DataSource = Types;
				type.DataBindings.Add("SelectedValue", dataSource, "type");

				name.DataBindings.Clear();
				name.DataBindings.Add("Text", dataSource, "Name");

				interval.DataBindings.Clear();
				interval.DataBindings.Add("Text", dataSource, "interval");

				occurrenceUnit.DataBindings.Clear();
				occurrenceUnit.DataSource = Units;
				occurrenceUnit.DataBindings.Add("SelectedValue", dataSource, "unit");

				amount.DataBindings.Clear();
				amount.DataBindings.Add(BindAmount("Text", "Amount"));
				
				startDate.DataBindings.Clear();
				startDate.DataBindings.Add(BindDate("Text", "Start"));

				lastOccurred.DataBindings.Clear();
				lastOccurred.DataBindings.Add(BindDate("Text", "lastOccurred"));
			}

		}
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		private ComboBox type;
		private Label label7;
		/// <summary>
		/// Created on first use by DetailForm and then reused. It keeps the DataSource it was given
		/// at that time.
		/// </summary>
		private RecurringAdvanced detailForm = null;


		private RecurringAdvanced DetailForm
		{
			get 
			{
				if (detailForm == null)
				{
					detailForm = new RecurringAdvanced();
					// Sharing this form's BindingContext gives the advanced form the same currency
					// manager, so its edits apply to the row this form is editing.
					detailForm.BindingContext = this.BindingContext;
					detailForm.DataSource = DataSource;
				}
				return detailForm;
			}
		}

		private System.Windows.Forms.MainMenu menu;
		private System.Windows.Forms.MenuItem editMenu;
		private System.Windows.Forms.MenuItem deleteMenu;
		private System.Windows.Forms.MenuItem okMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem cancelMenu;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.interval = new System.Windows.Forms.TextBox();
			this.occurrenceUnit = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.name = new System.Windows.Forms.TextBox();
			this.amountLabel = new System.Windows.Forms.Label();
			this.amount = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.lastOccurred = new System.Windows.Forms.TextBox();
			this.startDate = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.input = new Microsoft.WindowsCE.Forms.InputPanel();
			this.menu = new System.Windows.Forms.MainMenu();
			this.okMenu = new System.Windows.Forms.MenuItem();
			this.editMenu = new System.Windows.Forms.MenuItem();
			this.deleteMenu = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.cancelMenu = new System.Windows.Forms.MenuItem();
			this.type = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.advancedButton = new System.Windows.Forms.Button();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 56);
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.Text = "Occurs every";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// interval
			// 
			this.interval.Location = new System.Drawing.Point(84, 52);
			this.interval.MaxLength = 4;
			this.interval.Size = new System.Drawing.Size(32, 20);
			this.interval.Text = "";
			// 
			// occurrenceUnit
			// 
			this.occurrenceUnit.DisplayMember = "Name";
			this.occurrenceUnit.Location = new System.Drawing.Point(120, 52);
			this.occurrenceUnit.Size = new System.Drawing.Size(112, 21);
			this.occurrenceUnit.ValueMember = "Value";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(40, 32);
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.Text = "Name";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// name
			// 
			this.name.Location = new System.Drawing.Point(84, 28);
			this.name.Size = new System.Drawing.Size(148, 20);
			this.name.Text = "";
			// 
			// amountLabel
			// 
			this.amountLabel.Location = new System.Drawing.Point(32, 80);
			this.amountLabel.Size = new System.Drawing.Size(48, 16);
			this.amountLabel.Text = "Amount";
			this.amountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// amount
			// 
			this.amount.Location = new System.Drawing.Point(84, 76);
			this.amount.Size = new System.Drawing.Size(148, 20);
			this.amount.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(52, 128);
			this.label4.Size = new System.Drawing.Size(28, 16);
			this.label4.Text = "Last";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lastOccurred
			// 
			this.lastOccurred.Location = new System.Drawing.Point(84, 124);
			this.lastOccurred.ReadOnly = true;
			this.lastOccurred.Size = new System.Drawing.Size(148, 20);
			this.lastOccurred.Text = "";
			// 
			// startDate
			// 
			this.startDate.Location = new System.Drawing.Point(84, 100);
			this.startDate.Size = new System.Drawing.Size(148, 20);
			this.startDate.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(44, 104);
			this.label5.Size = new System.Drawing.Size(36, 16);
			this.label5.Text = "Start";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// input
			// 
			this.input.Enabled = true;
			// 
			// menu
			// 
			this.menu.MenuItems.Add(this.okMenu);
			this.menu.MenuItems.Add(this.editMenu);
			// 
			// okMenu
			// 
			this.okMenu.Text = "OK";
			this.okMenu.Click += new System.EventHandler(okMenu_Click);
			// 
			// editMenu
			// 
			this.editMenu.MenuItems.Add(this.deleteMenu);
			this.editMenu.MenuItems.Add(this.menuItem3);
			this.editMenu.MenuItems.Add(this.cancelMenu);
			this.editMenu.Text = "Edit";
			this.deleteMenu.Text = "Delete";
			this.deleteMenu.Click += new System.EventHandler(deleteMenu_Click);
			this.menuItem3.Text = "-";
			this.cancelMenu.Text = "Cancel";
			this.cancelMenu.Click += new System.EventHandler(cancelMenu_Click);
			// 
			// type
			// 
			this.type.DisplayMember = "Name";
			this.type.Location = new System.Drawing.Point(84, 4);
			this.type.Size = new System.Drawing.Size(148, 21);
			this.type.ValueMember = "Value";
			this.type.SelectedValueChanged += new System.EventHandler(this.type_SelectedValueChanged);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(48, 8);
			this.label7.Size = new System.Drawing.Size(32, 16);
			this.label7.Text = "Type";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// advancedButton
			// 
			this.advancedButton.Location = new System.Drawing.Point(144, 148);
			this.advancedButton.Size = new System.Drawing.Size(88, 22);
			this.advancedButton.Text = "Advanced...";
			this.advancedButton.Click += new System.EventHandler(this.advancedButton_Click);
			// 
			// RecurringDetail
			// 
			this.Controls.Add(this.advancedButton);
			this.Controls.Add(this.type);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.startDate);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.lastOccurred);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.amount);
			this.Controls.Add(this.amountLabel);
			this.Controls.Add(this.name);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.occurrenceUnit);
			this.Controls.Add(this.interval);
			this.Controls.Add(this.label1);
			this.Menu = this.menu;
			this.Text = "Recurring";
			this.Load += new System.EventHandler(this.RecurringDetail_Load);

		}
		#endregion

		/// <summary>
		/// A new array is built on every read. Name is what the combo box shows, and Value is what
		/// goes into the row's type column.
		/// </summary>
		protected NameValue[] Types
		{
			get { return
						new NameValue[] {
							new NameValue("Payment", "Payment"),
							new NameValue("Transfer", "Transfer"),
							new NameValue("Transfer balance", "TransferBalance") }; }
		}

		protected NameValue[] Units
		{
			get { return
						new NameValue[] {
							new NameValue("days", "Day"),
							new NameValue("weeks", "Week"),
							new NameValue("fortnights", "Fortnight"),
							new NameValue("months", "Month"),
							new NameValue("years", "Year") }; }
		}

		private Binding BindDate(string propertyName, string dataMember)
		{
			Binding b = new Binding(propertyName, DataSource, dataMember);
			b.Format += new ConvertEventHandler(DateFormat);
			b.Parse += new ConvertEventHandler(DateParse);
			return b;
		}

		private Binding BindAmount(string propertyName, string dataMember)
		{
			Binding b = new Binding(propertyName, DataSource, dataMember);
			b.Format += new ConvertEventHandler(AmountFormat);
			b.Parse += new ConvertEventHandler(AmountParse);
			return b;
		}

		/// <summary>
		/// Shows a decimal in the culture's currency format, e.g. 1234.5 becomes "$1,234.50" under
		/// US settings. Other values, such as DBNull, pass through unchanged.
		/// </summary>
		private void AmountFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is decimal)
			{
				e.Value = ((decimal)(e.Value)).ToString("c");
			}
		}

		/// <summary>
		/// NumberStyles.Currency accepts a currency symbol, group separators and parentheses, so
		/// "(12.00)" parses to -12.00.
		/// </summary>
		private void AmountParse(object sender, ConvertEventArgs e)
		{
			if (e.Value is string)
			{
				e.Value = decimal.Parse((string)(e.Value), System.Globalization.NumberStyles.Currency);
			}
		}

		private void DateFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is DateTime)
			{
				e.Value = ((DateTime)(e.Value)).ToShortDateString();
			}
		}

		/// <summary>
		/// .Date drops any time typed with the date, so the stored value is midnight of that day.
		/// </summary>
		private void DateParse(object sender, ConvertEventArgs e)
		{
			if (e.Value is string)
			{
				e.Value = DateTime.Parse((string)(e.Value)).Date;
			}
		}


		private void okMenu_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void cancelMenu_Click(object sender, EventArgs e)
		{
			// Rolls back changes made through the bindings since the edit began, then closes
			// without setting DialogResult to OK.
			BindingContext[DataSource].CancelCurrentEdit();
			Close();
		}

		private void deleteMenu_Click(object sender, EventArgs e)
		{
			// The current row is read before CancelCurrentEdit because cancelling a row added
			// through AddNew and never ended leaves it Detached. Delete is then skipped for that
			// row and only called for a row already in the table.
			DataRowView row = (DataRowView)BindingContext[DataSource].Current;
			BindingContext[DataSource].CancelCurrentEdit();
			if (row.Row.RowState != DataRowState.Detached) row.Delete();
			Close();
		}

		private void RecurringDetail_Load(object sender, EventArgs e)
		{
			name.Focus();
		}

		/// <summary>
		/// Only TransferBalance disables the amount box and its label. Any other value leaves them
		/// enabled, including a SelectedValue that is not a string, such as null before binding.
		/// </summary>
		private void type_SelectedValueChanged(object sender, EventArgs e)
		{
			bool includeAmount = true;
			string selectedValue = (type.SelectedValue is string)? (string)type.SelectedValue : "";
			switch (selectedValue)
			{
				case "TransferBalance":
					includeAmount = false;
					break;
 
				default:
					break;
			}
			amount.Enabled = includeAmount;
			amountLabel.Enabled = includeAmount;
		}

		/// <summary>
		/// Reapplies the type rule when the form regains focus, e.g. on return from the advanced
		/// dialog, so the amount field matches the bound type.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			type_SelectedValueChanged(this, EventArgs.Empty);
		}
		private Button advancedButton;
		private ComboBox occurrenceUnit;

		private void advancedButton_Click(object sender, EventArgs e)
		{
			// Shown modally. It edits the same current row through the shared BindingContext.
			DetailForm.ShowDialog();
		}

	}
}
