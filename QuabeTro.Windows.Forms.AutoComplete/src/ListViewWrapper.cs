/*
 * Gives autocomplete to the box a ListView opens for editing an item label. That box exists only
 * during an edit, so the wrapper waits for BeforeLabelEdit and then runs the base class's
 * handle-created step. AfterLabelEdit stores the accepted label for Text. Both handlers are
 * attached in the constructor and detached on disposal.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Wraps a <see cref="ListView"/>: AutoComplete works on the box that edits an item's label.
	/// </summary>
	public class ListViewWrapper : ControlWrapper, IControlText
	{
		/// <summary>
		/// Accepts any ListView whatever its LabelEdit setting, ignores designMode, and returns
		/// null for anything else.
		/// </summary>
		internal class Factory : IComponentWrapperFactory
		{
			public bool CanWrapComponent(IComponent component, bool designMode)
			{
				return component is ListView;
			}

			public IComponentWrapper WrapComponent(IComponent component, bool designMode)
			{
				if (CanWrapComponent(component, designMode))
				{
					return new ListViewWrapper((ListView)component);
				}
				return null;
			}
		}

		/// <summary>
		/// Starts empty and changes only when an edit ends with a non-null label.
		/// </summary>
		private string _Text = "";

		private ListViewWrapper(ListView listView) : base(listView)
		{
			listView.BeforeLabelEdit += new LabelEditEventHandler(HandleBeforeLabelEdit);
			listView.AfterLabelEdit += new LabelEditEventHandler(HandleAfterLabelEdit);
		}

		/// <summary>
		/// Gets the last edited label.
		/// </summary>
		public string Text {
			get {
				return _Text;
			}
		}

		protected override IntPtr GetEditControlHandleImpl()
		{
			return Win32.GetEditCtlHwnd(Control.Handle);
		}

		// The edit box exists once the edit has begun.
		private void HandleBeforeLabelEdit(object sender, LabelEditEventArgs e)
		{
			// BeginInvoke posts the call to the message queue, so it runs after this handler has
			// returned and the edit box has been created.
			Control.BeginInvoke(new Action<EventArgs>(OnComponentHandleCreated), EventArgs.Empty);
		}

		private void HandleAfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A null Label means the edit was cancelled, so the previous label is kept.
			if (e.Label != null) {
				_Text = e.Label;
			}
		}

		/// <summary>
		/// Removing a new delegate works because delegates compare equal by target and method. The
		/// handlers must be detached before the base disposal runs.
		/// </summary>
		protected override void OnComponentDisposed(EventArgs e)
		{
			((ListView)Control).BeforeLabelEdit -= new LabelEditEventHandler(HandleBeforeLabelEdit);
			((ListView)Control).AfterLabelEdit -= new LabelEditEventHandler(HandleAfterLabelEdit);

			base.OnComponentDisposed(e);
		}
	}
}
