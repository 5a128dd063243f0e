/*
 * Dialog for editing the advanced fields of one recurring row: its end date, a transfer account, a
 * recurring item of that account, a percentage and a minimum. Setting DataSource binds every field
 * to that row's view. It also builds an account view from the same DataSet, which feeds the
 * account combo box and, through its Account_Recurring relation, the recurring combo box. Small
 * Format and Parse handlers convert between display text and stored values, and turn empty text
 * into DBNull.
 */
namespace CALSANOR.PocketBalance
{
	using System;
	using System.Windows.Forms;
	using System.Data;
    using System.Globalization;
	using CALSANOR.BankBalance;
    using Microsoft.WindowsCE.Forms;

	public class RecurringAdvanced : Form
	{
        private Label recurringLabel;
        private ComboBox transferRecurring;
        private Label accountLabel;
        private ComboBox transferAccount;
        private Label label2;
        private TextBox percentage;
        private TextBox endDate;
        private MainMenu menu;
        private InputPanel inputPanel;
        private TextBox minimum;
        private Label label1;
        private Label label6;

        private object dataSource = null;

        public RecurringAdvanced()
		{
			InitializeComponent();
		}

        public object DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                // Each control's bindings are cleared before rebinding, so setting DataSource
                // again does not stack duplicate bindings.
                dataSource = value;
                endDate.DataBindings.Clear();
                endDate.DataBindings.Add(BindDate("Text", value, "End"));

                // The value must be a DataView whose table belongs to a DataSet that has an
                // Account table.
                DataView view = (DataView)value;
                DataTable table = view.Table.DataSet.Tables["Account"];
                DataView accounts = view.DataViewManager.CreateDataView(table);
                transferAccount.DataBindings.Clear();
                transferAccount.DataSource = accounts;
                transferAccount.DataBindings.Add("SelectedValue", value, "transferAccount");
                
                transferRecurring.DataBindings.Clear();
                // Binds the item list to the recurring child rows of the account that is current
                // in the accounts view. That view also backs transferAccount, so picking an
                // account refills this list.
                transferRecurring.DataBindings.Add("DataSource", accounts, "Account_Recurring");
                transferRecurring.DataBindings.Add("SelectedValue", value, "balanceRecurringID");

                percentage.DataBindings.Clear();
                // Only a Parse handler is attached here, so the percentage is displayed without
                // currency formatting but is read back as a currency-style decimal.
                percentage.DataBindings.Add("Text", value, "percent").Parse += new ConvertEventHandler( AmountParse );

                minimum.DataBindings.Clear();
                minimum.DataBindings.Add(BindAmount("Text", value, "minimum"));
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.recurringLabel = new System.Windows.Forms.Label();
            this.transferRecurring = new System.Windows.Forms.ComboBox();
            this.accountLabel = new System.Windows.Forms.Label();
            this.transferAccount = new System.Windows.Forms.ComboBox();
            this.percentage = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.endDate = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.menu = new System.Windows.Forms.MainMenu();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.minimum = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            // 
            // recurringLabel
            // 
            this.recurringLabel.Location = new System.Drawing.Point(16, 60);
            this.recurringLabel.Size = new System.Drawing.Size(56, 16);
            this.recurringLabel.Text = "Recurring";
            this.recurringLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // transferRecurring
            // 
            this.transferRecurring.DisplayMember = "Name";
            this.transferRecurring.Location = new System.Drawing.Point(76, 56);
            this.transferRecurring.Size = new System.Drawing.Size(156, 21);
            this.transferRecurring.ValueMember = "id";
            // 
            // accountLabel
            // 
            this.accountLabel.Location = new System.Drawing.Point(24, 36);
            this.accountLabel.Size = new System.Drawing.Size(48, 16);
            this.accountLabel.Text = "Account";
            this.accountLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // transferAccount
            // 
            this.transferAccount.DisplayMember = "Name";
            this.transferAccount.Location = new System.Drawing.Point(76, 32);
            this.transferAccount.Size = new System.Drawing.Size(156, 21);
            this.transferAccount.ValueMember = "id";
            // 
            // percentage
            // 
            this.percentage.Location = new System.Drawing.Point(76, 80);
            this.percentage.Size = new System.Drawing.Size(156, 20);
            this.percentage.Text = "";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(4, 84);
            this.label6.Size = new System.Drawing.Size(68, 16);
            this.label6.Text = "Percentage";
            this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // endDate
            // 
            this.endDate.Location = new System.Drawing.Point(76, 8);
            this.endDate.Size = new System.Drawing.Size(156, 20);
            this.endDate.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(48, 12);
            this.label2.Size = new System.Drawing.Size(24, 16);
            this.label2.Text = "End";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // minimum
            // 
            this.minimum.Location = new System.Drawing.Point(76, 104);
            this.minimum.Size = new System.Drawing.Size(156, 20);
            this.minimum.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 108);
            this.label1.Size = new System.Drawing.Size(60, 16);
            this.label1.Text = "Minimum";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // RecurringAdvanced
            // 
            this.Controls.Add(this.minimum);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.endDate);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.recurringLabel);
            this.Controls.Add(this.transferRecurring);
            this.Controls.Add(this.accountLabel);
            this.Controls.Add(this.transferAccount);
            this.Controls.Add(this.percentage);
            this.Controls.Add(this.label6);
            this.Menu = menu;
            this.Text = "Advanced";
        }

        private Binding BindDate( string propertyName, object dataSource, string dataMember )
        {
            Binding binding = new Binding( propertyName, dataSource, dataMember );
            binding.Format += new ConvertEventHandler( DateFormat );
            binding.Parse += new ConvertEventHandler( DateParse );
            return binding;
        }

        private Binding BindAmount( string propertyName, object dataSource, string dataMember )
        {
            Binding binding = new Binding( propertyName, dataSource, dataMember );
            binding.Format += new ConvertEventHandler( AmountFormat );
            binding.Parse += new ConvertEventHandler( AmountParse );
            return binding;
        }

        private void AmountFormat(object sender, ConvertEventArgs e)
        {
            // Uses the current culture's currency format.
            if( e.Value is decimal ) e.Value = ((decimal)e.Value).ToString("c");
        }

        private void AmountParse(object sender, ConvertEventArgs e)
        {
            // Empty text stores DBNull. Otherwise the text is parsed as a currency-style decimal,
            // and text that is not a number throws.
            if( e.Value is string ) e.Value = ((string)e.Value).Length == 0 ? (object)DBNull.Value : Decimal.Parse((string)e.Value, NumberStyles.Currency );
        }

        private void DateFormat(object sender, ConvertEventArgs e)
        {
            if( e.Value is DateTime ) e.Value = ((DateTime)e.Value).ToShortDateString();
        }

        private void DateParse(object sender, ConvertEventArgs e)
        {
            // Empty text stores DBNull. Otherwise the parsed value keeps only its date, so any
            // time of day is dropped.
            if( e.Value is string ) e.Value = ((string)e.Value).Length == 0 ? (object)DBNull.Value : DateTime.Parse((string)e.Value).Date;
        }
    }
}
