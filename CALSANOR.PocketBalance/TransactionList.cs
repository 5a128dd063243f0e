/*
 * A list control that shows an account's transactions in date, name and balance columns, drawing
 * each name in a color chosen per transaction. Activating, deleting or adding a row first points
 * the shared binding manager at that row, then opens or changes it, then notifies the account's
 * group and repaints. Editing uses one modal detail form, created on first use, that shares this
 * list's binding context and data source so both see the same current row.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Collections.Specialized;
using CALSANOR.BankBalance;
using CALSANOR.PocketGuid;
using CALSANOR.PocketControls;
using Microsoft.WindowsCE.Forms;

namespace CALSANOR.PocketBalance
{
	public class TransactionList : DetailList
	{
		private Account account;
		/// <summary>
		/// Brushes keyed by color, filled while painting names and disposed after each paint pass.
		/// </summary>
		private HybridDictionary brushes;
		
		private TransactionDetail detailForm;
		
		public TransactionList()
		{
			account = null;
			brushes = new HybridDictionary();
			
			detailForm = null;
			
			Size = new Size(240, 128);
			Font = new Font(Font.Name, 8, Font.Style);
			
			
			Columns = new ListColumn[]
				{
					new ListColumn("Date", "Date", new ConvertEventHandler(DateFormat), 60, HorizontalAlignment.Left),
					new ListColumn("Name", "Name", 90),
					new ListColumn("Balance", "Balance", new ConvertEventHandler(AmountFormat), 70, HorizontalAlignment.Right)
				};
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			// Runs after base painting, so cached brushes live only for a single paint pass.
			foreach (Brush brush in brushes.Values)
			{
				brush.Dispose();
			}
			
			brushes.Clear();
		}
		
		
		public Account Account
		{
			get { return account; }
			set { account = value; Invalidate(); }
		}
		
		
		public void MoveTo(int index)
		{
			SelectedIndex = index;
			EnsureVisible();
		}
		
		public void EnsureVisible()
		{
			EnsureVisible(SelectedIndex);
		}
		
		
		/// <summary>
		/// Sharing BindingContext and DataSource keeps the form's current row equal to the row
		/// positioned by this list.
		/// </summary>
		private TransactionDetail DetailForm
		{
			get
			{
				if (detailForm == null)
				{
					detailForm = new TransactionDetail();
					detailForm.BindingContext = BindingContext;
					detailForm.DataSource = DataSource;
				}
				
				return detailForm;
			}
		}
		
		
		protected override void OnItemActivate(EventArgs e)
		{
			base.OnItemActivate(e);
			
			if (SelectedIndex != -1)
			{
				// Moving the position makes Current, and so the detail form, show the selected
				// row.
				BindingContext[DataSource].Position = SelectedIndex;
				
				DataRowView row = (DataRowView)BindingContext[DataSource].Current;
				row.BeginEdit();
				
				if (DetailForm.ShowDialog() == DialogResult.OK)
				{
					// The row edit is ended only when the dialog returns OK.
					row.EndEdit();
				}
				
				// Account must be set before activating, deleting or adding, because account.Group
				// is used here.
				account.Group.OnChanged(false);
				Invalidate();
			}
		}
		
		protected override void OnItemDelete(EventArgs e)
		{
			base.OnItemDelete(e);
			
			if (SelectedIndex != -1)
			{
				BindingContext[DataSource].Position = SelectedIndex;
				
				DataRowView row = (DataRowView)BindingContext[DataSource].Current;
				
				row.Delete();
				
				account.Group.OnChanged(false);
				Invalidate();
			}
		}
		
		public void AddNew()
		{
			BindingManagerBase manager = DetailForm.BindingContext[DataSource];
			
			// Captured before AddNew, which moves Current to the new row; stays null for an empty
			// list.
			DataRowView oldRow = manager.Count > 0 ? manager.Current as DataRowView : null;
			
			manager.AddNew();

			DataRowView newRow = (DataRowView)manager.Current;
			
			newRow["id"] = PocketGuid.PocketGuid.NewGuid();
			
			if (oldRow != null)
			{
				newRow["Date"] = oldRow["Date"];
				newRow["type"] = oldRow["type"];
				newRow["Balance"] = oldRow["Balance"];
			}
			
			
			if (DetailForm.ShowDialog() == DialogResult.OK)
			{
				newRow.EndEdit();
			}
			
			account.Group.OnChanged(false);
			Invalidate();
		}

		
		private void AmountFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is decimal)
			{
				// The "c" format renders the decimal as currency for the current culture.
				e.Value = ((decimal)e.Value).ToString("c");
			}
		}
		
		private void DateFormat(object sender, ConvertEventArgs e)
		{
			if (e.Value is DateTime)
			{
				// The "m" format shows month and day only.
				e.Value = ((DateTime)e.Value).ToString("m");
			}
		}
		
		
		protected override int PaintItem(object row, ListColumn column, Graphics graphics, Point location, Font font, Brush brush)
		{
			// Only the name column is colored; other columns keep the brush passed in.
			if (column.DisplayMember == "Name")
			{
				Transaction transaction = new Transaction(account, (DataRowView)row);
				
				Color transactionColor = AccountView.TransactionColor(transaction);
				
				// One brush per distinct color is made during a paint pass and reused for later
				// rows.
				if (!brushes.Contains(transactionColor))
				{
					brushes.Add(transactionColor, new SolidBrush(transactionColor));
				}
					
				brush = (Brush)brushes[transactionColor];
			}
			
			return base.PaintItem(row, column, graphics, location, font, brush);
		}
	}
}
