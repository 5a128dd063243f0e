/*
 * Shared helpers and view tests. Start opens an AccountView in a new temporary working folder and
 * pumps messages until its account box is enabled or 30 seconds pass. Detail binds an
 * AccountViewDetail to one account of an in-memory group, with no form. Find and Shown locate
 * controls, and Paint renders a control to a bitmap for pixel checks. Parallel runs are turned off
 * for the assembly because Start changes the process's current directory.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CALSANOR.BankBalance;
using CALSANOR.PocketBalance;
using CALSANOR.PocketGraph;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ViewTests
{
	/// <summary>
	/// Depth-first search that returns the first control of type T below the parent, or null.
	/// </summary>
	public static T Find<T>(Control parent) where T : Control
	{
		foreach (Control c in parent.Controls)
		{
			if (c is T) return (T) c;
			T found = Find<T>(c);
			if (found != null) return found;
		}
		return null;
	}

	public static AccountViewDetail Detail(AccountGroup group, string id)
	{
		AccountViewDetail detail = new AccountViewDetail();
		detail.Size = new Size(240, 243);
		detail.Account = group.GetAccount(id);
		detail.DataBind();
		return detail;
	}

	public static Bitmap Paint(Control control)
	{
		Bitmap bitmap = new Bitmap(control.Width, control.Height);
		control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
		return bitmap;
	}

	public static AccountView Start()
	{
		// A new folder per start keeps each test's BankBalData.xml apart from the others.
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		Environment.CurrentDirectory = folder;
		AccountView view = new AccountView(DateTime.Now);
		view.Show();
		ComboBox box = Find<ComboBox>(view);
		DateTime timeout = DateTime.Now.AddSeconds(30);
		// An enabled account box is taken as the end of loading. If it is not enabled within 30
		// seconds, the view is returned anyway.
		while (!box.Enabled && DateTime.Now < timeout)
		{
			Application.DoEvents();
		}
		return view;
	}

	public static AccountViewDetail Shown(AccountView view)
	{
		foreach (Control panel in view.Controls)
			foreach (Control c in panel.Controls)
				if (c is AccountViewDetail && c.Visible) return (AccountViewDetail) c;
		return null;
	}

	[Fact]
	public void StartShowsTheAccountChosenInTheAccountBox()
	{
		AccountView view = Start();
		Assert.True(File.Exists("BankBalData.xml"));

		ComboBox box = Find<ComboBox>(view);
		box.SelectedIndex = box.FindStringExact("Savings account");
		Application.DoEvents();
		Assert.Equal("savings", Shown(view).Account.ID);
		HScrollBar graphScroll = Find<HScrollBar>(Shown(view));
		// The bottom of the graph's scroll bar must lie inside the view's client area.
		Assert.True(view.PointToClient(graphScroll.PointToScreen(new System.Drawing.Point(0, graphScroll.Height))).Y <= view.ClientSize.Height);
		foreach (DataRowView row in (DataView) Find<TransactionList>(Shown(view)).DataSource)
		{
			Assert.Equal("savings", row["accountID"]);
		}
		view.Close();

		// Its menus, tapped while the data is still loading, do nothing.
		AccountView loading = new AccountView(DateTime.Now);
		// No answer is hooked, so any dialog would block the test; returning shows that none
		// opened.
		DialogTests.Menu(loading, "New", "Account");
		DialogTests.Menu(loading, "New", "Transaction");
		DialogTests.Menu(loading, "New", "Recurring");
		DialogTests.Menu(loading, "Account", "Settings");
		loading.Dispose();
	}

	[Fact]
	public void TransactionListShowsRowsColouredByTypeWithAScrollBar()
	{
		AccountGroup group = BankBalanceTests.Sample();
		TransactionList list = Find<TransactionList>(Detail(group, "current"));
		VScrollBar bar = Find<VScrollBar>(list);
		bar.Value = 0;
		Bitmap bitmap = Paint(list);
		DataView view = (DataView) list.DataSource;
		Assert.Equal(view.Count - 1, bar.Maximum);
		Assert.Equal(new[] { "Date", "Name", "Balance" }, Array.ConvertAll(list.Columns, c => c.DisplayMember));

		// Red belongs to no type, so a row drawn in an unexpected ink does not match a type
		// colour.
		Color[] colours = { Color.Silver, Color.Salmon, Color.SteelBlue, Color.SeaGreen, Color.Red };
		TransactionType[] types = { TransactionType.Balance, TransactionType.Payment, TransactionType.Recurring, TransactionType.Transfer };
		for (int i = 0; i < 4; i++)
		{
			Transaction t = new Transaction(list.Account, view[i]);
			// Samples the band from x 62 to 152 of each row.
			Assert.Equal(colours[Array.IndexOf(types, t.Type)], NearestInk(bitmap, new Rectangle(62, i * list.RowHeight, 90, list.RowHeight), colours));
		}

		// A row pressed low in the list is highlighted where it was pressed.
		DialogTests.Mouse(list, "OnMouseDown", MouseButtons.Left, 6 * list.RowHeight + 1);
		bitmap = Paint(list);
		Assert.Equal(6, list.SelectedIndex);
		// The pressed row at index 6 shows the selection colour, and the row below does not.
		Assert.Equal(list.SelectedColor.ToArgb(), bitmap.GetPixel(156, 6 * list.RowHeight + 1).ToArgb());
		Assert.NotEqual(list.SelectedColor.ToArgb(), bitmap.GetPixel(156, 7 * list.RowHeight + 1).ToArgb());

		// Made taller after it was painted, it paints the rows that now fit.
		list.Size = new Size(240, 200);
		bitmap = Paint(list);
		Transaction tenth = new Transaction(list.Account, view[10]);
		Assert.Equal(colours[Array.IndexOf(types, tenth.Type)], NearestInk(bitmap, new Rectangle(62, 10 * list.RowHeight, 90, list.RowHeight), colours));

		// A long history: the row of today is scrolled into view before the list is first painted.
		for (int i = 0; i < 150; i++) group.GetAccount("savings").AddTransaction(new DateTime(2025, 1, 1).AddDays(i), "Interest");
		list = Find<TransactionList>(Detail(group, "savings"));
		Assert.True(list.SelectedIndex > 150);
		// Today's row is centred: the scroll value is the selected index less half the rows that
		// fit.
		Assert.Equal(list.SelectedIndex - list.Height / list.RowHeight / 2, Find<VScrollBar>(list).Value);
	}

	static Color NearestInk(Bitmap bitmap, Rectangle band, Color[] colours)
	{
		// The background is the bottom-right pixel. The ink is the band's pixel most unlike it,
		// which is then matched to the nearest listed colour.
		Color background = bitmap.GetPixel(bitmap.Width - 1, bitmap.Height - 1), ink = background;
		for (int x = band.Left; x < band.Right; x++)
			for (int y = band.Top; y < band.Bottom; y++)
				if (Distance(bitmap.GetPixel(x, y), background) > Distance(ink, background)) ink = bitmap.GetPixel(x, y);
		Color nearest = colours[0];
		foreach (Color c in colours)
			if (Distance(ink, c) < Distance(ink, nearest)) nearest = c;
		return nearest;
	}

	static int Distance(Color a, Color b)
	{
		// The sum of the red, green and blue differences; alpha is ignored.
		return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);
	}

	[Fact]
	public void GraphScrollsItsWindowAndClickingAPointSelectsItsTransaction()
	{
		AccountGroup group = BankBalanceTests.Sample();
		AccountViewDetail detail = Detail(group, "current");
		Graph graph = Find<Graph>(detail);
		TransactionList list = Find<TransactionList>(detail);
		float start = graph.XAxis.Range.Min;
		Find<HScrollBar>(detail).Value = 0;
		// Scrolling to 0 moves the window's start 60 lower.
		Assert.Equal(start - 60, graph.XAxis.Range.Min);

		Paint(graph);
		CALSANOR.PocketGraph.Point point = null;
		foreach (CALSANOR.PocketGraph.Point p in graph.Scaled[0].Points)
			if (p.Tag != null) point = p;
		Assert.NotEqual(((DataRowView) point.Tag)["id"], ((DataView) list.DataSource)[list.SelectedIndex]["id"]);
		MethodInfo mouseUp = typeof(Graph).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
		// Scaled coordinates become pixels: x times (width - 1), and y flipped because 0 is at the
		// bottom.
		mouseUp.Invoke(graph, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int) Math.Round(point.X * (graph.Width - 1)), (int) Math.Round((1 - point.Y) * (graph.Height - 1)), 0) });
		Assert.Equal(((DataRowView) point.Tag)["id"], ((DataView) list.DataSource)[list.SelectedIndex]["id"]);
	}

	[Fact]
	public void GraphDrawsCreditNegatedOnTheAccountsOwnScale()
	{
		AccountGroup group = BankBalanceTests.Sample();
		// Reaches the savings Account row through the parent relation, then makes it Credit with a
		// -2000 minimum.
		DataRowView savings = group.GetAccount("savings").Transactions[0].Row.GetParentRow("Account_Transaction").Table.DefaultView.FindRows("savings")[0];
		savings["type"] = "Credit";
		savings["minBalance"] = -2000m;
		Graph graph = Find<Graph>(Detail(group, "savings"));
		foreach (CALSANOR.PocketGraph.Point p in graph.DataSource[0].Points)
			if (p.Tag != null) Assert.Equal(-Convert.ToSingle(((DataRowView) p.Tag)["Balance"]), p.Y);
		Assert.Equal(-2000f, graph.YAxis.Range.Min);
		Assert.Equal(0f, graph.YAxis.Range.Max);
	}
}
