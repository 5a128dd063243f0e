using System;
using System.Data;
using System.IO;
using CALSANOR.BankBalance;
using Xunit;

public class BankBalanceTests
{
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
		DateTime end = DateTime.Now.Date.AddDays(current.ProjectedDays);
		decimal balance = 0;
		DateTime lastSalary = DateTime.MinValue;
		foreach (DataRowView row in current.Transactions)
		{
			Transaction t = new Transaction(current, row);
			balance = t.Type == TransactionType.Balance ? (decimal) t.Balance : balance + t.Amount;
			Assert.Equal(balance, (decimal) t.Balance);
			Assert.True(t.Date <= end);
			if (t.Name == "Salary") lastSalary = t.Date;
		}
		Assert.True(lastSalary > end.AddMonths(-1));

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
		decimal before = current.GetBalance(date);
		DataRowView row = current.Transactions.AddNew();
		row["id"] = "count";
		row["Date"] = date;
		row["type"] = "Balance";
		row["Balance"] = 2000m;
		row.EndEdit();
		Transaction set = group.GetTransaction(row);
		group.OnChanged(false);
		Assert.Equal(2000m - before, set.Amount);
		Assert.Equal(2000m, (decimal) set.Balance);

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
}
