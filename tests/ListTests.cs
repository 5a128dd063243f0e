/*
 * Checks the transaction list's context menu: a right press on row 2, the menu's popup and a click
 * on its first item delete that row without opening the detail dialog. The saved file must then
 * show the next row's balance recomputed from the row above the deleted one.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using CALSANOR.PocketBalance;
using Xunit;

public class ListTests
{
	[Fact]
	public void ContextMenuDeleteRemovesThePressedRowAndOpensNoDialog()
	{
		AccountView view = ViewTests.Start();
		TransactionList list = ViewTests.Find<TransactionList>(ViewTests.Shown(view));
		ViewTests.Find<VScrollBar>(list).Value = 0;
		DataView rows = (DataView) list.DataSource;
		object top = rows[0]["id"], pressed = rows[2]["id"], next = rows[3]["id"];
		// The balance of the row above the pressed one: after the delete, the next row's balance
		// must be this plus its own Amount.
		decimal before = (decimal) rows[1]["Balance"];
		bool opened = false;
		EventHandler dialog = DialogTests.Answer<TransactionDetail>(delegate(TransactionDetail d) { opened = true; DialogTests.Menu(d, "Edit", "Cancel"); });

		DialogTests.Mouse(list, "OnMouseDown", MouseButtons.Right, 2 * list.RowHeight + 1);
		// The popup is raised by reflection, as a shown menu would raise it, before the first item
		// is clicked.
		typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list.ContextMenu, new object[] { EventArgs.Empty });
		list.ContextMenu.MenuItems[0].PerformClick();
		// The mouse-up after the menu must not open the dialog; if it did, the answer would set
		// opened.
		DialogTests.Mouse(list, "OnMouseUp", MouseButtons.Right, 2 * list.RowHeight + 1);
		Application.Idle -= dialog;

		DataTable saved = DialogTests.Saved();
		Assert.False(opened);
		Assert.Empty(saved.Select("id='" + pressed + "'"));
		Assert.Single(saved.Select("id='" + top + "'"));
		DataRow after = saved.Select("id='" + next + "'")[0];
		Assert.Equal(before + (decimal) after["Amount"], after["Balance"]);
		view.Close();
	}
}
