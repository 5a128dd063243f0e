/*
 * Lists an account's recurring entries in three columns (last date, name, amount) and opens one
 * shared RecurringDetail dialog to edit or add rows. It can also delete rows directly. Each action
 * first places the BindingContext's currency manager on the row, then shows the dialog or deletes.
 * It then notifies the account's group through OnChanged and repaints. Account must be set before
 * these run, because each one reads account.Group.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CALSANOR.BankBalance;
using CALSANOR.PocketControls;
using CALSANOR.PocketGuid;

namespace CALSANOR.PocketBalance
{
	public class RecurringList : DetailList
	{
		private Account account;
		private RecurringDetail detailForm;

		public RecurringList()
		{
			account = null;
			detailForm = null;
			Size = new System.Drawing.Size(240, 128);
			this.Font = new System.Drawing.Font(Font.Name, 8f, Font.Style);

			Columns =
				new ListColumn[] {
													new ListColumn("Last", "lastOccurred",
													new ConvertEventHandler(DateFormat), 60, HorizontalAlignment.Left),
			new ListColumn("Name", "Name", 90),
													new ListColumn("Amount", "Amount", 
													new ConvertEventHandler(AmountFormat), 70, HorizontalAlignment.Right)}
				;
		}

		public Account Account
		{
			get { return account; }
			set { account = value; Invalidate(); }
		}

		/// <summary>
		/// Built once and reused. It shares this list's BindingContext, so the detail form edits
		/// whatever row is current here.
		/// </summary>
		private RecurringDetail DetailForm
		{
			get 
			{
				if (detailForm == null)
				{
					detailForm = new RecurringDetail();
					detailForm.BindingContext = this.BindingContext;
					detailForm.DataSource = DataSource;
				}
				return detailForm;
			}
		}

		protected override void OnItemActivate(EventArgs e)
		{
			base.OnItemActivate (e);
			if (SelectedIndex != -1)
			{
				// Moves the currency manager to the selected row, so Current and the detail form's
				// bindings both refer to it.
				BindingContext[DataSource].Position = SelectedIndex;

				// edit an existing payment
				DataRowView drv = (DataRowView)BindingContext[DataSource].Current;
				// BeginEdit lets the dialog's Cancel roll the row back, and EndEdit commits the
				// changes only when OK is chosen.
				drv.BeginEdit();
				// The OnChanged(true) call below runs whether or not the dialog returned OK.
				if (DetailForm.ShowDialog() == DialogResult.OK)
				{
					drv.EndEdit();
				}
				// mark as changed
				account.Group.OnChanged(true);

				// refresh the screen
				Invalidate();
			}
		}

		protected override void OnItemDelete(EventArgs e)
		{
			base.OnItemDelete (e);
			if (SelectedIndex != -1)
			{
				BindingContext[DataSource].Position = SelectedIndex;

				// delete an existing payment
				DataRowView drv = (DataRowView)BindingContext[DataSource].Current;
				// Deletes without opening the dialog. OnChanged is then passed false, unlike the
				// edit and add paths.
				drv.Delete();

				// mark as changed
				account.Group.OnChanged(false);

				// refresh the screen
				Invalidate();
			}
		}

		public void AddNew()
		{
			// edit a new payment
			BindingContext[DataSource].AddNew();
			// AddNew makes the new row current. It gets a fresh id from PocketGuid before the
			// dialog opens and stays uncommitted until EndEdit on OK.
			DataRowView drv = (DataRowView)BindingContext[DataSource].Current;

			drv["id"] = PocketGuid.PocketGuid.NewGuid();
			if (DetailForm.ShowDialog() == DialogResult.OK)
			{
				drv.EndEdit();
			}
			// mark as changed
			account.Group.OnChanged(true);

			// refresh the screen
			Invalidate();
		}

		private void AmountFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is decimal)
			{
				e.Value = ((decimal)(e.Value)).ToString("c");
			}
		}

		private void DateFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is DateTime)
			{
				// "m" is the month/day pattern, e.g. "June 15" under US settings, which keeps the
				// 60-pixel Last column short.
				e.Value = ((DateTime)(e.Value)).ToString("m");
			}
		}

	}
}
