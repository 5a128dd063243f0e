/*
 * Shows one account as two tabs: a transaction list with a balance graph underneath, and a list of
 * recurring items. The caller sets Account and then calls DataBind, which binds both lists,
 * selects today's transaction and draws the graph. The graph shows dayCount days starting at
 * start, and start is recomputed from the scroll bar on every scroll change and on SelectDate.
 * Clicking a plotted point moves the list selection to that point's transaction row.
 */
namespace CALSANOR.PocketBalance
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using System.Drawing;
    using CALSANOR.BankBalance;
    using CALSANOR.PocketGraph;
    using Microsoft.WindowsCE.Forms;

    public class AccountViewDetail : Control
    {
        private Account account = null;
        private DataView transactions = null;
        private DataView recurring = null;
        private DateTime start;
        public AccountViewDetail()
        {
            InitializeComponent();
        }

        public Account Account
        {
            get
            {
                return account;
            }
            set
            {
                // The two views are cached here, so Account must be set before DataBind; a null
                // value throws at the next line.
                account = value;
                transactions = account.Transactions;
                recurring = account.Recurring;
            }
        }

        /// <summary>
        /// Width of the graph window in days; Until is start plus this many days.
        /// </summary>
        private int dayCount = 60;

        Graph graph = null;
        TransactionList transactionList = null;
        RecurringList recurringList = null;
        TabControl tabControl;
        TabPage transactionPage;
        TabPage recurringPage;
        HScrollBar graphScroll;

        private void InitializeComponent()
        {
            tabControl = new TabControl();
            transactionPage = new TabPage();
            transactionList = new TransactionList();
            graph = new Graph();

            graphScroll = new HScrollBar();
            recurringPage = new TabPage();
            recurringList = new RecurringList();

            // 
            // tabControl
            // 

            tabControl.Controls.Add(transactionPage);
            tabControl.Controls.Add(recurringPage);
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size( 240, 243 );

            transactionList.Size = new Size(240, 96);

            graph.Location = new System.Drawing.Point(0, 100);
            graph.Size = new Size(240, 107);

            graphScroll.Location = new System.Drawing.Point(0, 207);
            graphScroll.Maximum = 30;
            graphScroll.Size = new Size(240, 13);
            graphScroll.Value = 10;
            graphScroll.ValueChanged += new EventHandler(graphScroll_ValueChanged);

            recurringList.Size = new Size( 240, 217 );

            transactionPage.Controls.Add( transactionList );
            transactionPage.Controls.Add( graph );
            transactionPage.Controls.Add( graphScroll );
            transactionPage.Location = new System.Drawing.Point(4, 4);
            transactionPage.Size = new Size( 232, 217 );
            transactionPage.Text = "Transactions";

            recurringPage.Controls.Add( recurringList );
            recurringPage.Location = new System.Drawing.Point(4, 4);
            recurringPage.Size = new Size( 232, 217 );
            recurringPage.Text = "Recurring";

            // 
            // AccountViewDetail
            // 
            this.Controls.Add( tabControl );
        }

        /// <summary>
        /// SelectDate already redraws the graph through the scroll handler, so the graph is rebuilt
        /// twice here.
        /// </summary>
        public void DataBind()
        {
            transactionList.Account = account;
            transactionList.DataSource = transactions;
            recurringList.Account = account;
            recurringList.DataSource = recurring;

            SelectDate( System.DateTime.Now );

            RefreshGraph( true );
        }

        /// <summary>
        /// Assumes the view is sorted by ascending Date: the scan stops at the first row on or
        /// after date. If every row is earlier, the index is clamped to the last row, and an empty
        /// view passes -1. Resetting the graph window from the scroll bar keeps it centred on now
        /// rather than on date.
        /// </summary>
        public void SelectDate(System.DateTime date)
        {
            DataView view = (DataView) transactionList.DataSource;
            int row = 0;
            while( row < view.Count && (System.DateTime)view[row]["Date"] < date ) row++;
            transactionList.MoveTo(Math.Min(row, view.Count-1));
            graphScroll_ValueChanged( this, EventArgs.Empty );
        }

        public void EnsureSelectionVisible()
        {
            transactionList.EnsureVisible();
        }

        /// <summary>
        /// Any exception while building the graph is shown in a message box instead of being thrown
        /// to the caller.
        /// </summary>
        private void RefreshGraph( bool invalidate )
        {
            try
            {
                DateTime until = Until;
                Series[] data = GetGraphData(start, until);
                graph.DataSource = data;
                graph.Click += new Graph.GraphEventHandler(graph_Click);
                graph.XAxis.Range = new Range(this.DateValue(start), this.DateValue(until));
                // The Y range comes from the balance series only, so the zero line does not widen
                // it.
                graph.YAxis.Range = this.GetBalanceRange(data[0].Range.Y);
                if( invalidate ) graph.Invalidate();
            }
            catch( Exception exception)
            {
                System.Windows.Forms.MessageBox.Show( exception.Message );
            }
        }

        /// <summary>
        /// A decimal MinBalance or MaxBalance on the account sets a fixed bound. Otherwise the data
        /// range is stretched to include zero; data from 120 to 800 gives 0 to 800.
        /// </summary>
        private Range GetBalanceRange(Range range)
        {
            float min = account.MinBalance is decimal ? Convert.ToSingle(account.MinBalance) : Math.Min( range.Min, 0 );
            float max = account.MaxBalance is decimal ? Convert.ToSingle(account.MaxBalance) : Math.Max( range.Max, 0 );
            return new Range(min, max );
        }

        private Series[] GetGraphData(DateTime start, DateTime until)
        {
            // The series opens with the balance at start, so the line begins at the window's left
            // edge even when no transaction falls on that day.
            decimal amount = GetGraphAmount(account.GetBalance( start ));

            System.Collections.ArrayList list = new System.Collections.ArrayList();

            list.Add( new CALSANOR.PocketGraph.Point( DateValue( start ), Convert.ToSingle( amount ) ));

            DataView transactions = account.Transactions;
            transactions.RowFilter = string.Format("Date>=#{0}# AND Date<=#{1}#", Account.DBDate(start), Account.DBDate(until));
            foreach( DataRowView row in transactions )
            {
                Transaction transaction = new Transaction(account, row);
                object balance = transaction.Balance;
                // A row whose balance is not decimal is plotted at zero.
                amount = GetGraphAmount(balance is decimal ? (decimal)balance : 0);
                list.Add( new CALSANOR.PocketGraph.Point( DateValue( transaction.Date ), Convert.ToSingle( amount ), row, AccountView.TransactionColor(transaction) ));
            }

            // Repeats the last amount at until, so the line runs flat to the right edge.
            list.Add( new CALSANOR.PocketGraph.Point( DateValue( until ), Convert.ToSingle( amount ) ));

            // The second series is a zero baseline drawn across the whole window.
            return new Series[]
                {
                    new Series(list),
                    new Series(new CALSANOR.PocketGraph.Point[2] { new CALSANOR.PocketGraph.Point(DateValue(start), 0), new CALSANOR.PocketGraph.Point(DateValue(until), 0) }, Color.RoyalBlue)
               };
        }

        private decimal GetGraphAmount(decimal amount)
        {
            // Credit balances are negated so they are plotted with the opposite sign.
            if (account.Type == AccountType.Credit) return -amount;
            return amount;
        }

        /// <summary>
        /// Whole days since DateTime.MinValue; the time of day is dropped by the integer division.
        /// </summary>
        private long DateValue(DateTime date)
        {
            return date.Ticks / TimeSpan.TicksPerDay;
        }

        private void graph_Click(object sender, CALSANOR.PocketGraph.GraphEventArgs e)
        {
            if (graph == null) return;
            if( graph.Scaled == null ) return;
            // Only the balance series is searched. The start and end points carry no Tag, so
            // clicking them selects nothing.
            System.Collections.IList points = graph.Scaled[0].ClosestPoints(new CALSANOR.PocketGraph.Point(e.scaledX, e.scaledY), .05, 5);
            if (points.Count > 0)
            {
                CALSANOR.PocketGraph.Point point = (CALSANOR.PocketGraph.Point)points[0];
                if (point.Tag != null)
                {
                    // Find needs the list view to be sorted on Date, order and id in that order;
                    // it returns -1 when no row matches.
                    int row = ((DataView)transactionList.DataSource).Find( new object[] { ((DataRowView)point.Tag)["Date"], ((DataRowView)point.Tag)["order"], ((DataRowView)point.Tag)["id"] });
                    if( row >= 0 ) transactionList.MoveTo(row);
                }
            }
        }

        void graphScroll_ValueChanged(object sender, EventArgs e)
        {
            // Maps the bar's 0 to 30 onto -1 to 2. With dayCount 60: value 10 gives scroll 0 and
            // start at now minus 30 days, so the window is centred on today; value 0 starts 90
            // days back.
            float scroll = (float)graphScroll.Value / 10 - 1;
            start = System.DateTime.Now.AddDays(scroll * dayCount - dayCount / 2);
            RefreshGraph( true );
        }

        /// <summary>
        /// Setting this does not redraw the graph, and the next scroll change or SelectDate
        /// overwrites it.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return this.start;
            }
            set
            {
                this.start = value;
            }
        }

        private DateTime Until
        {
        get
            {
                return this.start.AddDays(dayCount);
            }
        }

        /// <summary>
        /// The new width takes effect at the next scroll change or SelectDate.
        /// </summary>
        public int DayCount
        {
            get
            {
                return this.dayCount;
            }
            set
            {
                this.dayCount = value;
            }
        }

        public void AddTransaction()
        {
            transactionList.AddNew();
        }


        public void AddRecurring()
        {
            recurringList.AddNew();
        }
    }
}
