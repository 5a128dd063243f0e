/*
 * Exercises the balance model through its public calls: a sample AccountGroup is loaded and
 * regenerated with OnChanged, and its accounts' views are read back as Transaction and Recurring
 * wrappers. The tests check running balances, recurring dates, transfers, end dates and weekend
 * shifts. Tests that change a recurring row call OnChanged(true) before reading generated rows,
 * while the balance test calls OnChanged(false) after adding one. Generated rows are found by
 * setting RowFilter on an account's Transactions view, and the filter stays on the view that is
 * returned.
 */
using System;
using System.Data;
using System.IO;
using CALSANOR.BankBalance;
using Xunit;

public class BankBalanceTests
{
	/// <summary>
	/// Builds a new group from the sample data and accepts its changes, so each caller gets its own
	/// group with no pending edits.
	/// </summary>
	public static AccountGroup Sample()
	{
		AccountGroup group = new AccountGroup();
		group.LoadSample();
		group.AcceptChanges();
		return group;
	}

	[Fact]
	public void StartGeneratesRecurringUpToPlanAndReadsItBack()
	{
		AccountGroup group = new AccountGroup();
		group.LoadSample();
		group.OnChanged(true);
		Account current = group.GetAccount("current");
		// The horizon is today plus the account's ProjectedDays, and no generated row may fall
		// after it.
		DateTime end = DateTime.Now.Date.AddDays(current.ProjectedDays);
		decimal balance = 0;
		DateTime lastSalary = DateTime.MinValue;
		// Each row's Balance must be the previous running total plus its Amount, except a Balance
		// row, which resets the total to its own Balance.
		foreach (DataRowView row in current.Transactions)
		{
			Transaction t = new Transaction(current, row);
			balance = t.Type == TransactionType.Balance ? (decimal) t.Balance : balance + t.Amount;
			Assert.Equal(balance, (decimal) t.Balance);
			Assert.True(t.Date <= end);
			if (t.Name == "Salary") lastSalary = t.Date;
		}
		// A Salary row must fall within the last month before the horizon, so generation was
		// carried all the way up to it.
		Assert.True(lastSalary > end.AddMonths(-1));

		// Round trip through XML: the reread group is regenerated and must have as many
		// transactions, and the same balance just past the horizon.
		MemoryStream stream = new MemoryStream();
		group.WriteXml(stream);
		stream.Position = 0;
		AccountGroup read = new AccountGroup();
		read.ReadXml(stream);
		read.OnChanged(true);
		Assert.Equal(group.Tables["Transaction"].Rows.Count, read.Tables["Transaction"].Rows.Count);
		Assert.Equal(balance, read.GetAccount("current").GetBalance(end.AddDays(1)));
	}

	[Fact]
	public void BalanceTransactionSetsTheBalanceAndLaterOnesFollowIt()
	{
		AccountGroup group = Sample();
		Account current = group.GetAccount("current");
		DateTime date = DateTime.Now.Date.AddDays(1);
		// Taken before the row is added, so it is the balance the new Balance row must bridge.
		decimal before = current.GetBalance(date);
		DataRowView row = current.Transactions.AddNew();
		row["id"] = "count";
		row["Date"] = date;
		row["type"] = "Balance";
		row["Balance"] = 2000m;
		row.EndEdit();
		Transaction set = group.GetTransaction(row);
		// OnChanged(false) follows the edit. The row's Amount must be the target less the earlier
		// balance; for example, 1200 before gives an Amount of 800.
		group.OnChanged(false);
		Assert.Equal(2000m - before, set.Amount);
		Assert.Equal(2000m, (decimal) set.Balance);

		// Filtering to dates after the new row leaves the next transaction at index 0, and its
		// balance must carry on from 2000.
		DataView later = current.Transactions;
		later.RowFilter = string.Format("Date>#{0}#", Account.DBDate(date));
		Transaction next = new Transaction(current, later[0]);
		Assert.Equal(2000m + next.Amount, (decimal) next.Balance);
	}

	[Fact]
	public void NextOccursStepsByTheItemsUnit()
	{
		AccountGroup group = Sample();
		DataRowView row = group.GetAccount("current").Recurring[0];
		Recurring recurring = new Recurring(group.GetAccount("current"), row);
		// From 31 January with interval 2, Fortnight steps 28 days and Month steps calendar months
		// to 31 March. An empty unit is expected to step by days, as Day does.
		DateTime last = new DateTime(2026, 1, 31);
		row["interval"] = 2;
		string[] units = { "Day", "Week", "Fortnight", "Month", "Year", "" };
		DateTime[] expected = { last.AddDays(2), last.AddDays(14), last.AddDays(28), new DateTime(2026, 3, 31), new DateTime(2028, 1, 31), last.AddDays(2) };
		for (int i = 0; i < units.Length; i++)
		{
			row["unit"] = units[i];
			Assert.Equal(expected[i], recurring.NextOccurs(last));
		}
	}

	/// <summary>
	/// Adds a weekly recurring row of -20 on the current account with savings as its transfer
	/// account; callers adjust it and then call OnChanged(true).
	/// </summary>
	static DataRowView AddRecurring(AccountGroup group, string id, string type, DateTime start)
	{
		DataRowView row = group.GetAccount("current").Recurring.AddNew();
		row["id"] = id;
		row["Name"] = id;
		row["type"] = type;
		row["Amount"] = -20m;
		row["interval"] = 1;
		row["unit"] = "Week";
		row["Start"] = start;
		row["transferAccount"] = "savings";
		row.EndEdit();
		return row;
	}

	/// <summary>
	/// Returns the account's Transactions view with the filter left on it, so the caller keeps
	/// reading the filtered rows.
	/// </summary>
	static DataView Generated(AccountGroup group, string account, string filter)
	{
		DataView view = group.GetAccount(account).Transactions;
		view.RowFilter = filter;
		return view;
	}

	[Fact]
	public void RecurringTransferMovesItsAmountIntoTheTransferAccount()
	{
		AccountGroup group = Sample();
		DataView from = Generated(group, "current", "recurringID='r2'");
		DataView to = Generated(group, "savings", "type='Link'");
		Assert.True(to.Count > 0);
		// Each r2 row in current pairs with one Link row in savings, with -100 taken and +100
		// received. Savings then ends at 500 plus 100 per transfer.
		Assert.Equal(from.Count, to.Count);
		foreach (DataRowView row in from) Assert.Equal(-100m, group.GetTransaction(row).Amount);
		foreach (DataRowView row in to) Assert.Equal(100m, group.GetTransaction(row).Amount);
		Assert.Equal(500m + 100m * to.Count, group.GetAccount("savings").GetBalance(DateTime.Now.AddYears(1)));
	}

	[Fact]
	public void TransferBalanceTakesItsPercentOfTheOtherItemsBalanceWithItsMinimum()
	{
		AccountGroup group = Sample();
		DataRowView item = AddRecurring(group, "sweep", "TransferBalance", new DateTime(2026, 2, 26));
		item["unit"] = "Month";
		item["balanceRecurringID"] = "r1";
		item["percent"] = 10m;
		// The sweep must be a tenth of the r1 balance on 25 February and is mirrored in savings by
		// its negation. Lowering the minimum to 50 is expected to make the same Transaction report
		// 50 with no further OnChanged.
		item["minimum"] = 100000m;
		group.OnChanged(true);
		DataRowView first = Generated(group, "current", "recurringID='sweep'")[0];
		Transaction sweep = group.GetTransaction(first);
		Transaction salary = group.GetTransaction(Generated(group, "current", "recurringID='r1' AND Date=#2026-02-25#")[0]);
		Assert.Equal((decimal) salary.Balance / 10, sweep.Amount);
		Assert.Equal(-sweep.Amount, Generated(group, "savings", "LinkedTransaction='" + first["id"] + "'")[0]["Amount"]);

		item["minimum"] = 50m;
		Assert.Equal(50m, sweep.Amount);
	}

	[Fact]
	public void RecurringStopsAtItsEndDate()
	{
		AccountGroup group = Sample();
		DataRowView item = AddRecurring(group, "gym", "Payment", new DateTime(2026, 3, 2));
		item["End"] = new DateTime(2026, 3, 31);
		group.OnChanged(true);
		DataView generated = Generated(group, "current", "recurringID='gym'");
		// Weekly from Monday 2 March to 31 March gives 2, 9, 16, 23 and 30 March, which is five
		// rows.
		Assert.Equal(5, generated.Count);
		Assert.Equal(new DateTime(2026, 3, 30), generated[4]["Date"]);
	}

	[Fact]
	public void RecurringOnAWeekendMovesByItsHolidayAdjustment()
	{
		AccountGroup group = Sample();
		DataRowView item = AddRecurring(group, "club", "Payment", new DateTime(2026, 3, 7));
		// Saturday 7 March with holidayAdjust 1 is expected on Monday 9 March.
		item["holidayAdjust"] = 1;
		group.OnChanged(true);
		Assert.Equal(new DateTime(2026, 3, 9), Generated(group, "current", "recurringID='club'")[0]["Date"]);

		// Monthly from Saturday 1 August, moved back to Friday; later runs keep to the 1st, and a deleted last occurrence is not made again.
		DataRowView rent = AddRecurring(group, "rent", "Payment", new DateTime(2026, 8, 1));
		rent["unit"] = "Month";
		rent["holidayAdjust"] = -1;
		rent["End"] = new DateTime(2026, 8, 15);
		group.OnChanged(true);
		rent["End"] = new DateTime(2026, 9, 15);
		group.OnChanged(true);
		DataView generated = Generated(group, "current", "recurringID='rent'");
		Assert.Equal(new object[] { new DateTime(2026, 7, 31), new DateTime(2026, 9, 1) }, new[] { generated[0]["Date"], generated[1]["Date"] });
		// generated keeps its filter, so after this delete its index 1 is expected to hold the
		// October row.
		generated[1].Delete();
		rent["End"] = new DateTime(2026, 10, 15);
		group.OnChanged(true);
		Assert.Equal(2, generated.Count);
		Assert.Equal(new DateTime(2026, 10, 1), generated[1]["Date"]);
	}
}
