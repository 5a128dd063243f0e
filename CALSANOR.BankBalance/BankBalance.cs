/*
 * Keeps accounts, their transactions and recurring schedules in a DataSet whose schema is loaded
 * from an embedded resource, and wraps rows in small classes that read and write their columns.
 * Each wrapper holds a DataRowView and goes through AccountGroup to reach related rows by relation
 * name and id. AccountGroup.OnChanged drives the work: Refresh turns each recurring schedule into
 * transactions up to the account's projection horizon, then Recalculate walks every transaction in
 * date order to fill running balances per account. Amounts of linked and recurring transactions
 * are derived from other rows when read, so reading them can write to the row.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;
using CALSANOR.PocketGuid;

namespace CALSANOR.BankBalance
{
	public class NameValue {
		private string name;
		private object value;
		/// <summary>
		/// Name and value are fixed here; the pair has no setters.
		/// </summary>
		public NameValue(string name, object value) {
			this.name = name;
			this.value = value;
		}
		public string Name {
			get { return name; }
		}
		public object Value {
			get { return value; }
		}
	}
	
	public enum RecurringType {
			Payment,
			Transfer,
			TransferBalance
	};
	/// <summary>
	/// Wraps one Recurring row for its owning account; it reads the schedule columns and updates
	/// last and lastOccurred whenever it generates a transaction.
	/// </summary>
	public class Recurring {
		private Account account;
		private DataRowView row;
		public Recurring(Account account, DataRowView row) {
			this.account = account;
			this.row = row;
		}
		/// <summary>
		/// Looks up the transaction generated for the recurrence index stored in "last". It returns
		/// null when no index is recorded or that transaction row no longer exists.
		/// </summary>
		public Transaction Last {
			get {
				if (row["last"] == DBNull.Value) {
					return null;
				} else {
					// Each read of Transactions creates a new child view, so the filter set here
					// affects only this lookup.
					DataView trans = account.Transactions;
					trans.RowFilter = string.Format("recurringID='{0}' AND recurrenceIndex='{1}'", row["id"], row["last"]);
					return trans.Count > 0 ? new Transaction(account, trans[0]) : null;
				}
			}
		}
		public object Start {
			get { return row["Start"]; }
		}
		public object End {
			get { return row["End"]; }
		}
		public string ID {
			get { return (string) row["id"]; }
		}
		/// <summary>
		/// Returns the scheduled date of the next occurrence not yet generated, or null when there
		/// is neither a start date nor any history. The last generated transaction's date is
		/// preferred to the stored lastOccurred.
		/// </summary>
		public object NextOccurs() {
			Transaction t = Last;
			object last = t != null ? (object) t.Date : row["lastOccurred"];
			if (last is DateTime && row["Start"] != DBNull.Value) {
				// where the last occurrence keeps to the schedule, go on from its scheduled date, not its holiday-adjusted one
				DateTime next = (DateTime) row["Start"];
				// Example: with a weekly schedule that starts on a Saturday and holidayAdjust +1,
				// the last transaction is on the Monday. The Saturday adjusts to that Monday, so
				// the result is the next Saturday, not the Monday plus seven days.
				while (HolidayAdjust(next) < (DateTime) last) {
					next = NextOccurs(next);
				}
				// When the last date matches no adjusted scheduled date, the plain fallbacks below
				// are used instead.
				if (HolidayAdjust(next) == (DateTime) last) {
					// A loop is needed because several scheduled dates can adjust to one day. On a
					// daily schedule with +1, both Saturday and Sunday map to Monday, so both must
					// be skipped.
					while (HolidayAdjust(next) <= (DateTime) last) {
						next = NextOccurs(next);
					}
					return next;
				}
			}
			// The fallbacks step on from the last transaction, return Start when nothing has fired
			// yet, or step on from lastOccurred when the transaction is gone.
			if (t != null) {
				return NextOccurs(t.Date);
			} else if (row["Start"] != DBNull.Value && row["lastOccurred"] == DBNull.Value) {
				return row["Start"];
			} else if (row["lastOccurred"] != DBNull.Value) {
				return NextOccurs((DateTime)row["lastOccurred"]);
			} else {
				return null;
			}
		}
		/// <summary>
		/// Advances by interval units, and any unrecognised unit counts as days. AddMonths clamps
		/// the day, so the 31st plus one month in a 30-day month gives the 30th; the time of day is
		/// dropped.
		/// </summary>
		public DateTime NextOccurs(DateTime last) {
			int interval = (int)row["interval"];
			DateTime next;
			switch (row["unit"].ToString().ToLower()) {
				case "day":
					next = last.AddDays(interval); break;
				case "week":
					next = last.AddDays(7 * interval); break;
				case "fortnight":
					next = last.AddDays(14 * interval); break;
				case "month":
					next = last.AddMonths(interval); break;
				case "year":
					next = last.AddYears(interval); break;
				default:
					next = last.AddDays(interval); break;
			}
			return next.Date;
		}
		/// <summary>
		/// Payments and transfers use the fixed Amount. TransferBalance finds, across the whole
		/// group, the latest transaction up to the date that was generated by the schedule in
		/// balanceRecurringID. It scales that transaction's balance by percent (default 100) and
		/// takes the smaller of that and minimum (default 0). The result is 0 when no such
		/// transaction exists.
		/// </summary>
		public decimal GetAmount(DateTime date) {
			if (Type == RecurringType.Payment || Type == RecurringType.Transfer) {
				return Amount;
			}
			else if (Type == RecurringType.TransferBalance) {
				decimal minimum = row["minimum"] != DBNull.Value ? (decimal)row["minimum"] : 0;
				decimal percent = row["percent"] != DBNull.Value ? (decimal)row["percent"] : 100;
				DataView transactions = account.Group.Transactions;
				transactions.Sort = "Date DESC, order DESC";
				// DBDate gives yyyy-MM-dd, which goes inside # delimiters as a DataView date
				// literal.
				transactions.RowFilter = string.Format("Date<=#{0}# AND recurringID='{1}'", Account.DBDate(date), row["balanceRecurringID"]);
				if (transactions.Count > 0) {
					Transaction trans = account.Group.GetTransaction(transactions[0]);
					return Math.Min(minimum, (decimal)trans.Balance * percent / 100);
				}
			}
			return 0;
		}
		public DateTime HolidayAdjust(DateTime date) {
			return Transaction.HolidayAdjust(date, (int) row["holidayAdjust"]);
		}
		public void AddTransaction(DateTime date) {
			// Recurrence indexes start at 1 and count up by one from the stored "last".
			int index = row["last"] != DBNull.Value ? (int) row["last"] + 1 : 1;
			Transaction trans;
			switch (Type) {
				case RecurringType.Transfer:
				case RecurringType.TransferBalance:
					trans = account.AddTransfer(date, this); break;
				default:
					// The amount passed here is not stored for the Recurring type;
					// Transaction.Amount derives it later through GetTransactionRecurring and
					// GetAmount.
					trans = account.AddTransaction(date, Name, TransactionType.Recurring, Amount); break;
			}
			// Only when a transaction was created are last and lastOccurred advanced, and
			// NextOccurs depends on them to move on.
			if (trans != null) {
				trans.SetRecurring(this, index);
				row.BeginEdit();
				row["last"] = index;
				row["lastOccurred"] = date;
				row.EndEdit();
			}
		}
		public Account Account {
			get { return account; }
		}
		public Account TransferAccount {
			// Returns null when the transferAccount column holds no string.
			get { return row["transferAccount"] is string ? account.Group.GetAccount((string) row["transferAccount"]) : null; }
		}
		public decimal Amount {
			get { return row["Amount"] is decimal ? (decimal) row["Amount"] : 0; }
		}
		public string Name {
			get { return (string) row["Name"]; }
		}
		/// <summary>
		/// Matching ignores case, and any other value, including DBNull, counts as Payment; the
		/// setter writes the capitalised form.
		/// </summary>
		public RecurringType Type {
			get {
				if (row["type"] is string) {
					switch (((string) row["type"]).ToLower()) {
						case "transfer":
							return RecurringType.Transfer;
						case "transferbalance":
							return RecurringType.TransferBalance;
					}
				}
				return RecurringType.Payment;
			}
			set {
				switch (value) {
					case RecurringType.Transfer:
						row["type"] = "Transfer";
						break;
					case RecurringType.TransferBalance:
						row["type"] = "TransferBalance";
						break;
					default:
						row["type"] = "Payment";
						break;
				}
			}
		}
	}

	public enum TransactionType {
		Payment,
		Transfer,
		Link,
		Recurring,
		Balance
	}
	/// <summary>
	/// Wraps one Transaction row together with the account that owns it.
	/// </summary>
	public class Transaction {
		private Account account;
		private DataRowView row;
		public Transaction(Account account, DataRowView row) {
			this.account = account;
			this.row = row;
		}
		/// <summary>
		/// Moves a weekend date by adjust days at a time until it falls on a weekday, with the sign
		/// giving the direction; 0 turns the adjustment off. limit allows four steps, so an adjust
		/// of 7 from a Saturday, which never leaves Saturday, throws on the fourth step.
		/// </summary>
		public static DateTime HolidayAdjust(DateTime date, int adjust) {
			if (adjust != 0) {
				int limit = 3;
				while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) {
					date = date.AddDays(adjust);
					if (--limit < 0) {
						throw new Exception("Infeasible holiday adjustment specified");
					}
				}
			}
			return date;
		}
		public Account Account {
			get { return account; }
		}
		public DateTime Date {
			get { return (DateTime) row["Date"]; }
		}
		public string Name {
			get {
				if (row["Name"] is string) {
					return (string) row["Name"];
				} else {
					switch (Type) {
						case TransactionType.Balance:
							return "Balance adjustment";
						default:
							return "Unknown";
					}
				}
			}
		}
		/// <summary>
		/// Link rows take the negated amount of their linked row, and Recurring rows take their
		/// schedule's amount for this date. Either value is written back before the stored amount
		/// is returned, with 0 when the stored value is not a decimal.
		/// </summary>
		public decimal Amount {
			get {
				switch (Type) {
					case TransactionType.Link:
						Transaction trans = account.Group.GetLinkedTransaction(row);
						if (trans != null) {
							Amount = -trans.Amount;
						}
						break;
					case TransactionType.Recurring:
						Recurring r = account.Group.GetTransactionRecurring(row);
						if (r != null) {
							Amount = r.GetAmount(Date);
						}
						break;
				}
				return row["Amount"] is decimal ? (decimal) row["Amount"] : 0;
			}
			set {
				// An equal value is not written, so repeated reads through the getter above do not
				// open an edit on the row.
				if (!value.Equals(row["Amount"])) {
					row.BeginEdit();
					row["Amount"] = value;
					row.EndEdit();
				}
			}
		}
		public object Balance {
			// Returns null when no balance has been computed or stored.
			get { return row["Balance"] is decimal ? row["Balance"] : null; }
			set {
				if (!value.Equals(row["Balance"])) {
					row.BeginEdit();
					row["Balance"] = value;
					row.EndEdit();
				}
			}
		}
		/// <summary>
		/// True for added, modified or deleted rows until their changes are accepted.
		/// </summary>
		public bool HasChanged { get { return row.Row.RowState != DataRowState.Unchanged; } }
		public void SetRecurring(Recurring recurring, int index) {
			row.BeginEdit();
			row["recurringID"] = recurring.ID;
			row["recurrenceIndex"] = index;
			row.EndEdit();
			// Setting the type last makes Amount derive from the schedule from now on.
			Type = TransactionType.Recurring;
		}
		public Transaction Link {
			get { return account.Group.GetLinkedTransaction(row); }
			// Stores the other row's id in LinkedTransaction and marks this row as Link, so its
			// Amount mirrors the other row's amount with the opposite sign.
			set {
				row.BeginEdit();
				row["LinkedTransaction"] = value.row["id"];
				row.EndEdit();
				Type = TransactionType.Link;
			}
		}
		public TransactionType Type {
			get {
				if (row["type"] is string) {
					switch (((string) row["type"]).ToLower()) {
						case "balance": return TransactionType.Balance;
						case "link": return TransactionType.Link;
						case "recurring": return TransactionType.Recurring;
						case "transfer": return TransactionType.Transfer;
					}
				}
				return TransactionType.Payment;
			}
			set {
				switch (value) {
					case TransactionType.Balance:
						row["type"] = "Balance"; break;
					case TransactionType.Link:
						row["type"] = "Link"; break;
					case TransactionType.Recurring:
						row["type"] = "Recurring"; break;
					case TransactionType.Transfer:
						row["type"] = "Transfer"; break;
					default:
						row["type"] = "Payment"; break;
				}
			}
		}
	}
	
	/// <summary>
	/// Wraps a row that belongs to an account through the AccountTransfer relation, tied to the
	/// schedule that produced it.
	/// </summary>
	public class Transfer {
		private Recurring recurring;
		private DataRowView row;
		public Transfer(Recurring recurring, DataRowView row) {
			this.recurring = recurring;
			this.row = row;
		}
		public Recurring Recurring {
			get { return recurring; }
		}
		public Account Account {
			get {
				DataRow acct = row.Row.GetParentRow("AccountTransfer");
				// Returns null when the row has no parent account.
				return acct != null ? recurring.Account.Group.GetAccount((string) acct["id"]) : null;
			}
		}
		public string Name {
			get { return (recurring == null) ? "Transfer" : recurring.Name; }
		}
	}
	
	public enum AccountType {
		Current,
		Savings,
		Credit
	}
	public class Account {
		private AccountGroup group;
		private DataRowView row;
		public Account(AccountGroup group, DataRowView row) {
			this.group = group;
			this.row = row;
		}
		public static string DBDate(DateTime date) { return date.ToString("yyyy-MM-dd"); }
		public Transaction AddTransaction(DateTime date, string name) {
			return AddTransaction(date, name, TransactionType.Payment, 0);
		}
		/// <summary>
		/// AddNew on the account's child view attaches the new row to this account. The order
		/// column sorts rows within a day: balance rows get 0, zero-amount payments 1 and other
		/// payments 2. Other types set neither Amount nor order.
		/// </summary>
		public Transaction AddTransaction(DateTime date, string name, TransactionType type, decimal amount) {
			DataView trans = Transactions;
			DataRowView row = trans.AddNew();
			row["id"] = PocketGuid.PocketGuid.NewGuid().ToString();
			row["Date"] = date;
			row["Name"] = name;
			switch (type) {
				case TransactionType.Payment:
					row["Amount"] = amount;
					row["order"] = amount == 0 ? 1 : 2;
					break;
				case TransactionType.Balance:
					row["Balance"] = amount;
					row["order"] = 0;
					break;
			}
			row.EndEdit();
			return new Transaction(this, row);
		}
		/// <summary>
		/// Creates a Transfer row here and a zero payment in the target account, then links the
		/// target row to the first row so its amount mirrors it with the opposite sign. The first
		/// row is returned so the caller can tag it as recurring.
		/// </summary>
		public Transaction AddTransfer(DateTime date, Recurring recurring) {
			Transaction trans1 = AddTransaction(date, recurring.Name, TransactionType.Transfer, 0);
			Transaction trans2 = recurring.TransferAccount.AddTransaction(date, recurring.Name);
			trans2.Link = trans1;
			return trans1;
		}
		public AccountGroup Group {
			get { return group; }
		}
		public DataView Transactions {
			// Each read builds a new child view, so callers can set filters and sorts without
			// affecting each other.
			get { return this.row.CreateChildView("Account_Transaction"); }
		}			
		public DataView Recurring {
			get { return this.row.CreateChildView("Account_Recurring"); }
		}			
		public DataView Balances {
			get { return this.row.CreateChildView("Account_Balance"); }
		}			
		/// <summary>
		/// Gives the balance at the start of the date: the stored Balance of the latest earlier
		/// transaction, ordered by date, then order, then id, or 0 when there is none. It depends
		/// on Recalculate having filled Balance.
		/// </summary>
		public decimal GetBalance(DateTime date) {
			DataView trans = Transactions;
			trans.RowFilter = string.Format("Date<#{0}#", DBDate(date));
			trans.Sort = "Date DESC, order DESC, id DESC";
			decimal balance = trans.Count > 0 ? (decimal) new Transaction(this, trans[0]).Balance : 0;
			trans.Dispose();
			return balance;
		}
		public string ID {
			get { return (string) row["id"]; }
		}
		public string Name {
			get { return (string) row["Name"]; }
		}
		public AccountType Type {
			get {
				switch(row["type"].ToString().ToLower()) {
					case "savings": return AccountType.Savings;
					case "credit": return AccountType.Credit;
				}
				return AccountType.Current;
			}
		}
		/// <summary>
		/// Falls back to 30 days when the column is null.
		/// </summary>
		public int ProjectedDays { get { return (row["projectedDays"] == DBNull.Value) ? 30 : (int) row["projectedDays"]; } }
		public object MinBalance {
			get { return row["minBalance"] is decimal ? row["minBalance"] : null; }
		}
		public object MaxBalance {
			get { return row["maxBalance"] is decimal ? row["maxBalance"] : null; }
		}
	}

	/// <summary>
	/// The tables' own default views are sorted by id so GetRow can use FindRows. The view
	/// manager's settings give the display order, and the Transaction order "Date, order, id" is
	/// also the order in which Recalculate accumulates balances.
	/// </summary>
	public class AccountGroup : DataSet {
		public event EventHandler Changed;
		public AccountGroup() {
			LoadSchema();
			Tables["Account"].DefaultView.Sort = "id";
			Tables["Transaction"].DefaultView.Sort = "id";
			Tables["Recurring"].DefaultView.Sort = "id";
			DefaultViewManager.DataViewSettings["Account"].Sort = "Name";
			DefaultViewManager.DataViewSettings["Transaction"].Sort = "Date, order, id";
			DefaultViewManager.DataViewSettings["Recurring"].Sort = "Start";
		}
		private void LoadSchema() {
			Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), "BankBalanceData.xsd");
			XmlReader r = new XmlTextReader(s);
			try {
				ReadXmlSchema(r);
			} finally {
				r.Close();
				s.Close();
			}
		}
		/// <summary>
		/// Refreshing first makes newly generated rows count as changes. Recalculation and the
		/// Changed event happen only while the DataSet has pending changes.
		/// </summary>
		public void OnChanged(bool refresh) {
			if (refresh) {
				Refresh();
			}
			if (HasChanges()) {
				Recalculate();
				if (Changed != null) {
					Changed(this, EventArgs.Empty);
				}
			}
		}
		public void LoadSample() {
			Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), "SampleData.xml");
			XmlReader r = new XmlTextReader(s);
			try {
				try {
					ReadXml(r);
				} catch (Exception e) {
					// The row errors are appended so the rows that failed to load are reported.
					throw new Exception(e.Message + GetErrors(), e);
				}
			} finally {
				r.Close();
				s.Close();
			}
			OnChanged(true);
		}
		/// <summary>
		/// Each RowError is used as a format string with the column names as arguments, so {0} in
		/// an error becomes the first column's name.
		/// </summary>
		public string GetErrors() {
			string s = "";
			if (HasErrors) {
				foreach (DataTable t in Tables) {
					if (t.HasErrors) {
						ArrayList cols = new ArrayList();
						foreach (DataColumn c in t.Columns) {
							cols.Add(c.ColumnName);
						}
						string[] colnames = (string[]) cols.ToArray(typeof(string));
						foreach (DataRow r in t.GetErrors()) {
							s += "\n" + "[" + t.TableName + "]";
							s += string.Format(r.RowError, colnames);
						}
					}
				}
			}
			return s;
		}
		public DataView Accounts {
			get { return this.DefaultViewManager.CreateDataView(Tables["Account"]); }
		}
		public DataView Transactions {
			get { return this.DefaultViewManager.CreateDataView(Tables["Transaction"]); }
		}
		/// <summary>
		/// For each account, generates every occurrence up to today plus ProjectedDays that is not
		/// past End. The loop steps along unadjusted scheduled dates while each transaction is
		/// placed on its holiday-adjusted date, and it ends when NextOccurs gives no date.
		/// </summary>
		public void Refresh() {
			foreach(DataRowView row in Accounts) {
				Account acct = new Account(this, row);
				DateTime end = DateTime.Now.Date.AddDays(acct.ProjectedDays);
				foreach (DataRowView row2 in acct.Recurring) {
					Recurring recur = new Recurring(acct, row2);
					object next = recur.NextOccurs();
					while (next is DateTime && (DateTime) next <= end && !(recur.End is DateTime && (DateTime) next > (DateTime) recur.End)) {
						DateTime adjusted = recur.HolidayAdjust((DateTime) next);
						recur.AddTransaction(adjusted);
						next = recur.NextOccurs((DateTime) next);
					}
				}
			}
		}
		/// <summary>
		/// Runs in two passes over the transactions in date order. The first pass keeps the stored
		/// balances of leading rows and stops at the first row that is changed, dated today or
		/// later, or has no balance. It also stops at once when the table holds more rows than the
		/// view, as with deleted rows, which the view leaves out.
		/// </summary>
		private void Recalculate() {
			HybridDictionary balancecache = new HybridDictionary();
			DataView trans = Transactions;
			int n = 0;
			for (; n < trans.Count; n++) {
				Transaction transaction = GetTransaction(trans[n]);
				if (transaction.HasChanged || transaction.Date >= DateTime.Now.Date || Tables["Transaction"].Rows.Count > trans.Count) {
					break;
				}
				object balance = transaction.Balance;
				if (!(balance is decimal)) {
					break;
				}
				balancecache[transaction.Account.ID] = balance;
			}
			// Keeps a running balance for each account id, starting at 0 for an account not yet
			// seen.
			for (; n < trans.Count; n++) {
				Transaction transaction = GetTransaction(trans[n]);
				decimal balance = balancecache.Contains(transaction.Account.ID) ? (decimal)balancecache[transaction.Account.ID] : 0;
				switch (transaction.Type) {
					case TransactionType.Balance: {
						object amount = transaction.Balance;
						if (amount is decimal) {
							// A Balance row fixes the balance and records the difference as its
							// amount; with a running 100 and a stated 80, the amount becomes -20
							// and the balance 80.
							transaction.Amount = (decimal) amount - balance;
							balance = (decimal) amount;
						}
						break;
					}
					default: {
						// Reading Amount may first rewrite the amount of a linked or recurring
						// row.
						object amount = transaction.Amount;
						if (amount is decimal) {
							balance += (decimal) amount;
						}
						break;
					}
				}
				transaction.Balance = balance;
				balancecache[transaction.Account.ID] = balance;
			}
		}
		private DataRowView GetRow(string tableName, object id) {
			// An unknown id throws, because FindRows then returns an empty array.
			return Tables[tableName].DefaultView.FindRows(id)[0];
		}
		public Account GetAccount(object id) {
			return new Account(this, GetRow("Account", id));
		}
		public Transaction GetTransaction(DataRowView trans) {
			// The owning account is taken from the parent row, and the row is fetched again
			// through the id-sorted default view.
			DataRow acct = trans.Row.GetParentRow("Account_Transaction");
			return new Transaction(GetAccount((string) acct["id"]), GetRow("Transaction", trans["id"]));
		}
		public Transaction GetLinkedTransaction(DataRowView trans) {
			DataRow linked = trans.Row.GetParentRow("LinkedTransaction");
			// Returns null when the row has no linked transaction; otherwise the linked row is
			// wrapped with its own account.
			return (linked != null) ? new Transaction(GetAccount((string) linked.GetParentRow("Account_Transaction")["id"]), GetRow("Transaction", linked["id"])) : null;
		}
		public Recurring GetTransactionRecurring(DataRowView trans) {
			DataRow recurringTransactionRow = trans.Row.GetParentRow("RecurringTransaction");
			// Returns null when the row was not generated by a schedule; otherwise the schedule is
			// wrapped with the account that owns it.
			return (recurringTransactionRow != null) ? new Recurring(GetAccount(recurringTransactionRow.GetParentRow("Account_Recurring")["id"]), GetRow("Recurring", recurringTransactionRow["id"])) : null;
		}
	}
}
