/*
 * Base for wrappers around a Windows Forms Control. It forwards the control's Validated and
 * HandleCreated events to the wrapper events and reads the edit handle and text directly from the
 * control.
 */
using System;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Abstract base class for control wrappers.
	/// </summary>
	public abstract class ControlWrapper : ComponentWrapperBase
	{
		// Constructors & Destructor
		protected ControlWrapper(Control control) : base(control)
		{
			control.Validated += new EventHandler(ControlValidated);
			control.HandleCreated += new EventHandler(ControlHandleCreated);
		}

		// Methods
		
		protected override string GetEditControlTextImpl()
		{
			return Control.Text;
		}

		protected override IntPtr GetEditControlHandleImpl()
		{
			// Reading Handle creates the window if it does not exist yet, which raises
			// HandleCreated.
			return Control.Handle;
		}

		// Properties
		
		/// <summary>
		/// Gets the <see cref="Control"/>.
		/// </summary>
		protected Control Control {
			get {
				return (Control)Component;
			}
		}

		// Event Handling
		
		private void ControlValidated(object sender, System.EventArgs e)
		{
			OnComponentValidated(e);
		}

		private void ControlHandleCreated(object sender, System.EventArgs e)
		{
			OnComponentHandleCreated(e);
		}
		
		protected override void OnComponentDisposed(System.EventArgs e)
		{
			// Runs before the base method, because base sets Component to null, after which
			// Control would be null.
			Control.Validated -= new EventHandler(ControlValidated);
			Control.HandleCreated -= new EventHandler(ControlHandleCreated);
			
			base.OnComponentDisposed(e);
		}
	}
}
