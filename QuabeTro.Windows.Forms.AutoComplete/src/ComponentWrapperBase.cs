/*
 * Base for wrappers that adapt one component to the manager. It holds the component, keeps the
 * manager passed to Initialize, and exposes three events (validated, edit handle created,
 * disposed) that subclasses raise through the protected On methods. The handle and text of the
 * edit control come from abstract methods that subclasses implement. When the component is
 * disposed, the base unhooks itself, clears the component and raises ComponentDisposed, which the
 * manager answers by disposing itself.
 */
using System;
using System.Runtime.CompilerServices;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Abstract base class for component wrappers.
	/// </summary>
	public abstract class ComponentWrapperBase : IComponentWrapper
	{
		// Events

		private EventHandler ValidatedEvent;
		/// <summary>
		/// Explicit interface events with synchronized accessors: add and remove lock the instance,
		/// so concurrent subscriptions cannot lose a handler.
		/// </summary>
		event System.EventHandler IComponentWrapper.ComponentValidated
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add {
				ValidatedEvent = (EventHandler)System.Delegate.Combine(ValidatedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {
				ValidatedEvent = (EventHandler)System.Delegate.Remove(ValidatedEvent, value);
			}
		}

		private EventHandler HandleCreatedEvent;
		event System.EventHandler IComponentWrapper.EditControlHandleCreated
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add {
				HandleCreatedEvent = (EventHandler)System.Delegate.Combine(HandleCreatedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {
				HandleCreatedEvent = (EventHandler)System.Delegate.Remove(HandleCreatedEvent, value);
			}
		}

		private EventHandler DisposedEvent;
		event System.EventHandler IComponentWrapper.ComponentDisposed
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add {
				DisposedEvent = (EventHandler)System.Delegate.Combine(DisposedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {
				DisposedEvent = (EventHandler)System.Delegate.Remove(DisposedEvent, value);
			}
		}

		// Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentWrapperBase"/> class.
		/// </summary>
		/// <param name="component">Wrapped component.</param>
		/// <exception cref="ArgumentNullException">
		/// 	<paramref name="component"/> is a null reference (<b>Nothing</b> in Visual Basic).
		/// </exception>
		protected ComponentWrapperBase(System.ComponentModel.IComponent component)
		{
			if (component == null) {
				throw new System.ArgumentNullException("component");
			}
			// Assigning through the property also subscribes to the component's Disposed event.
			this._Component = component;
		}

		// Methods
		
		void IComponentWrapper.Initialize(IComponentManager manager)
		{
			// Forwards to the virtual OnInitialize so that subclasses can extend it.
			OnInitialize(manager);
		}

		protected abstract IntPtr GetEditControlHandleImpl();

		protected abstract string GetEditControlTextImpl();

		// Properties

		private System.ComponentModel.IComponent __Component;
		/// <summary>
		/// The synchronized setter moves the Disposed subscription: it unhooks from the old
		/// component and hooks the new one, and assigning null only unhooks.
		/// </summary>
		private System.ComponentModel.IComponent _Component {
			get {
				return __Component;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				if (__Component != null) {
					__Component.Disposed -= new EventHandler(this._Component_Disposed);
				}
				__Component = value;
				if (__Component != null) {
					__Component.Disposed += new EventHandler(this._Component_Disposed);
				}
			}
		}

		/// <summary>
		/// Gets the wrapped <see cref="System.ComponentModel.IComponent"/>.
		/// </summary>
		public System.ComponentModel.IComponent Component {
			get {
				return _Component;
			}
		}

		/// <summary>
		/// Gets the window handle of the edit control.
		/// </summary>
		/// <returns>The window handle of the edit control.</returns>
		public IntPtr GetEditControlHandle()
		{
			return GetEditControlHandleImpl();
		}

		/// <summary>
		/// Gets the text of the edit control.
		/// </summary>
		/// <returns>The text of the edit control.</returns>
		public string GetEditControlText()
		{
			return GetEditControlTextImpl();
		}

		private IComponentManager _Manager;

		/// <summary>
		/// Gets the <see cref="IComponentManager"/>.
		/// </summary>
		protected IComponentManager Manager {
			get {
				return _Manager;
			}
		}

		// Pseudo-Constructors

		/// <summary>
		/// Called when the wrapper is initialized.
		/// </summary>
		/// <param name="manager">
		/// 	The <see cref="IComponentManager"/> referencing this component wrapper.
		/// </param>
		protected virtual void OnInitialize(IComponentManager manager)
		{
			// Overrides must call this base method, or Manager stays null.
			_Manager = manager;
		}
	
		// Pseudo-Destructors

		/// <summary>
		/// Releases the wrapped component and raises the ComponentDisposed event.
		/// </summary>
		/// <param name="e">
		/// 	A <see cref="EventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnComponentDisposed(EventArgs e)
		{
			// Clearing the component also unhooks Disposed, and afterwards Component returns null.
			// Overrides that still need the component, such as ControlWrapper's, use it before
			// calling this base method.
			this._Component = null;

			// Raised with this wrapper as the sender; the manager's handler responds by disposing
			// the manager.
			if (DisposedEvent != null) {
				DisposedEvent(this, e);
			}
		}

		/// <summary>
		/// Raises the ComponentValidated event.
		/// </summary>
		/// <param name="e">
		/// 	A <see cref="EventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnComponentValidated(EventArgs e)
		{
			if (ValidatedEvent != null) {
				ValidatedEvent(this, e);
			}
		}

		/// <summary>
		/// Raises the EditControlHandleCreated event.
		/// </summary>
		/// <param name="e">
		/// 	A <see cref="EventArgs"/> that contains the event data.
		/// </param>
		protected virtual void OnComponentHandleCreated(EventArgs e)
		{
			if (HandleCreatedEvent != null) {
				HandleCreatedEvent(this, e);
			}
		}
		
		// Event Handlers
		
		private void _Component_Disposed(object sender, EventArgs e)
		{
			OnComponentDisposed(e);
		}
	}
}
