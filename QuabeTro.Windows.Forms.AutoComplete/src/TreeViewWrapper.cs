/*
 * Gives autocomplete to the box a TreeView opens for editing a node label. The box exists only
 * while an edit runs, so BeforeLabelEdit schedules the base class's handle-created step, and
 * AfterLabelEdit keeps the accepted label for Text. Handlers are attached in the constructor and
 * detached when the component is disposed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Wraps a <see cref="TreeView"/>: AutoComplete works on the box that edits a node's label.
	/// </summary>
	public class TreeViewWrapper : ControlWrapper, IControlText
	{
		/// <summary>
		/// Accepts any TreeView whatever its LabelEdit setting, ignores designMode, and returns
		/// null for anything else.
		/// </summary>
		internal class Factory : IComponentWrapperFactory
		{
			public bool CanWrapComponent(IComponent component, bool designMode)
			{
				return component is TreeView;
			}

			public IComponentWrapper WrapComponent(IComponent component, bool designMode)
			{
				if (CanWrapComponent(component, designMode))
				{
					return new TreeViewWrapper((TreeView)component);
				}
				return null;
			}
		}

		/// <summary>
		/// Starts empty and changes only when an edit ends with a non-null label.
		/// </summary>
		private string _Text = "";

		private TreeViewWrapper(TreeView treeView) : base(treeView)
		{
			treeView.BeforeLabelEdit += new NodeLabelEditEventHandler(HandleBeforeLabelEdit);
			treeView.AfterLabelEdit += new NodeLabelEditEventHandler(HandleAfterLabelEdit);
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
		private void HandleBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// BeginInvoke queues the call, so it runs only after this handler returns and the edit
			// box exists.
			Control.BeginInvoke(new Action<EventArgs>(OnComponentHandleCreated), EventArgs.Empty);
		}

		private void HandleAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// A null Label means the edit was cancelled, so the previous label stays.
			if (e.Label != null) {
				_Text = e.Label;
			}
		}

		/// <summary>
		/// Detaching with new delegates works because delegates compare by target and method. This
		/// happens before the base disposal.
		/// </summary>
		protected override void OnComponentDisposed(EventArgs e)
		{
			((TreeView)Control).BeforeLabelEdit -= new NodeLabelEditEventHandler(HandleBeforeLabelEdit);
			((TreeView)Control).AfterLabelEdit -= new NodeLabelEditEventHandler(HandleAfterLabelEdit);

			base.OnComponentDisposed(e);
		}
	}
}
