/*
 * Adapts a DataGrid text-box column, using the column's edit TextBox for the handle and text.
 * Autocomplete is switched on at each key press in that text box and off when the text box
 * validates or the grid's current cell changes. The factory accepts only columns that already
 * belong to a table style attached to a grid, which is also the only case in which the grid event
 * is hooked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    /// <summary>
	/// Wraps a <see cref="DataGridTextBoxColumn"/> component.
	/// </summary>
	public class DataGridTextBoxColumnWrapper : ComponentWrapperBase
	{
		internal class Factory : IComponentWrapperFactory
		{
			public bool CanWrapComponent(IComponent component, bool designMode)
			{
				// Only columns attached to a grid are accepted, whatever the design mode.
				if (component != null && 
					component is DataGridTextBoxColumn && 
					IsColumnValid((DataGridTextBoxColumn)component))
				{
					return true;
				}
				return false;
			}

			public IComponentWrapper WrapComponent(IComponent component, bool designMode)
			{
				// Returns null for anything the check rejects; ComponentManager.Create turns that
				// into an exception.
				if (CanWrapComponent(component, designMode))
				{
					return new DataGridTextBoxColumnWrapper((DataGridTextBoxColumn)component);
				}
				return null;
			}
		}

		private DataGridTextBoxColumnWrapper(DataGridTextBoxColumn column) : base (column)
		{
			// These handlers set Manager.Enabled. Until Initialize supplies the manager, Manager
			// is null, and the resulting exception is only traced.
			column.TextBox.KeyPress += new KeyPressEventHandler(HandleTextBoxKeyPress);
			column.TextBox.Validated += new EventHandler(HandleTextBoxValidated);

			if (IsColumnValid(column))
			{
				column.DataGridTableStyle.DataGrid.CurrentCellChanged += new EventHandler(HandleDataGridCurrentCellChanged);
			}
		}
		
		protected override IntPtr GetEditControlHandleImpl()
		{
			return Column.TextBox.Handle;
		}

		protected override string GetEditControlTextImpl()
		{
			return Column.TextBox.Text;
		}

		/// <summary>
		/// Gets the <see cref="DataGridTextBoxColumn"/>.
		/// </summary>
		protected DataGridTextBoxColumn Column {
			get {
				return (DataGridTextBoxColumn)Component;
			}
		}
		
		protected override void OnComponentDisposed(EventArgs e)
		{
			Column.TextBox.KeyPress -= new KeyPressEventHandler(HandleTextBoxKeyPress);
			Column.TextBox.Validated -= new EventHandler(HandleTextBoxValidated);

			// Checked again because the column may have been detached since construction; in that
			// case the grid is not touched.
			if (IsColumnValid(Column))
			{
				Column.DataGridTableStyle.DataGrid.CurrentCellChanged -= new EventHandler(HandleDataGridCurrentCellChanged);
			}

			base.OnComponentDisposed(e);
		}

		private void HandleTextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			try {
				// The Enabled setter returns early when the value is unchanged, so only the first
				// key press reaches COM. Errors, including ObjectDisposedException from a disposed
				// manager, are only traced.
				this.Manager.Enabled = true;
			}
			catch (Exception ex)
			{
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}
		}
		
		private void HandleTextBoxValidated(object sender, EventArgs e)
		{
			try {
				this.Manager.Enabled = false;
			}
			catch (Exception ex)
			{
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}
		}
		
		private void HandleDataGridCurrentCellChanged(object sender, EventArgs e)
		{
			try {
				// Moving to another cell turns autocomplete off until the next key press.
				this.Manager.Enabled = false;
			}
			catch (Exception ex)
			{
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}
		}
		
		private static bool IsColumnValid(DataGridTextBoxColumn column)
		{
			if (column.DataGridTableStyle == null || column.DataGridTableStyle.DataGrid == null)
			{
				return false;
			}
			return true;
		}
	}
}
