/*
 * Binds one component to the Windows autocomplete COM object. A registered wrapper factory adapts
 * the component, and this manager turns the string source into a list, creates the
 * AutoCompleteClass object, and keeps its options and enabled state in step with the properties.
 * Wrapper events drive the rest: a new edit handle tears down and rebuilds the COM setup,
 * validation adds the control's text to the string source when the owner auto-saves, and disposal
 * of the component disposes the manager. Nothing is built at design time or before the owner's
 * EndInit; changes made earlier are only stored.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.Win32;

using QuabeTro.Windows.Forms.AutoComplete.Interop;

namespace QuabeTro.Windows.Forms.AutoComplete
{
	/// <summary>
	/// Implements the required collaboration between a
	/// Windows Forms control, a <see cref="IStringSource"/>, and an
	/// <see cref="Interop.AutoCompleteClass"/> object.
	/// </summary>
	internal sealed partial class ComponentManager : IComponentManager
	{
		// Internal Classes
		private class EmptyStringSource : IStringSource 
		{
			private static EmptyStringSource s_instance;

			/// <summary>
			/// Takes the place of a null string source, so _StringSource is never null. Every
			/// member does nothing and Count is 0. The StringSource getter compares against this
			/// shared instance by reference and reports it as null.
			/// </summary>
			public static IStringSource Instance {
				get {
					if (s_instance == null) {
						s_instance = new EmptyStringSource();
					}
					return s_instance;
				}
			}

			private EmptyStringSource()
			{
			}

			public void AddString(string s)
			{
				
			}
			
			public int Count {
				get {
					return 0;
				}
			}
			
			public string this[int index] {
				get {
					return null;
				}
			}
			
			public void Load()
			{
				
			}
			
			public void RemoveString(string s)
			{
				
			}
			
			public void Save()
			{
				
			}
		}

		// Fields
		private static readonly ArrayList _ComponentWrapperFactories = new ArrayList();
		private FormManager _Owner;
		private IComponentWrapper _Wrapper;

		/// <summary>
		/// The constructor rejects null, and the setter replaces null with
		/// EmptyStringSource.Instance. CreateAutoCompleteList can use only an ISystemStringSource
		/// or an IStringSource; any other type yields no list.
		/// </summary>
		private object _StringSource;
		private string _Namespace;
		private AutoCompleteOptions _Options;
		private bool _Enabled;

		private Interop.AutoCompleteClass _AutoCompleteObject;
		/// <summary>
		/// Holds either the list taken from an ISystemStringSource or a StringSourceACListAdapter
		/// around an IStringSource. Only the first kind is ever passed to ReleaseComObject.
		/// </summary>
		private object _AutoCompleteList;
		/// <summary>
		/// ReleaseAutoComplete clears this flag. While it is true,
		/// EnsureAutoCompleteObjectInitialized returns at once, and the StringSource setter must
		/// reset the adapter in place instead of rebuilding it.
		/// </summary>
		private bool _AutoCompleteObjectInitalized;
		/// <summary>
		/// While this is true, the handle-created handler leaves the COM object alone.
		/// </summary>
		private bool _InitializingAutoCompleteObject;

		private bool _IsDisposed;
		private bool _ComponentDisposed;

		// Constructors
		static ComponentManager()
		{
			// Each registration inserts at the front of the list, so TextBoxWrapper's factory,
			// registered last, is asked first. Any factory registered later through
			// RegisterComponentWrapperFactory takes precedence over all of the built-in ones.
			RegisterComponentWrapperFactory(new ListViewWrapper.Factory());
			RegisterComponentWrapperFactory(new TreeViewWrapper.Factory());
			RegisterComponentWrapperFactory(new DataGridTextBoxColumnWrapper.Factory());
			RegisterComponentWrapperFactory(new ComboBoxWrapper.ComboBoxWrapperFactory());
			RegisterComponentWrapperFactory(new TextBoxWrapper.TextBoxWrapperFactory());
		}

		public static void RegisterComponentWrapperFactory(IComponentWrapperFactory factory) 
		{
			if (factory == null) {
				throw new ArgumentNullException("factory");
			}
			// Contains compares with Equals, so the same factory instance cannot be registered
			// twice.
			if (_ComponentWrapperFactories.Contains(factory)) {
				throw new ArgumentException(Res.GetString("Err_WrapperFactoryAlreadyRegistered"));
			}
			_ComponentWrapperFactories.Insert(0, factory);
		}

		private static IComponentWrapperFactory LookupComponentWrapperFactory(IComponent component, bool designMode)
		{
			// The first factory that accepts the component wins, searching from the most recently
			// registered one.
			foreach (IComponentWrapperFactory factory in _ComponentWrapperFactories) {
				if (factory.CanWrapComponent(component, designMode)) {
					return factory;
				}
			}
			return null;
		}

		// Methods
		
		public static IComponentManager Create(FormManager owner, IComponent component, object stringSource, string @namespace, AutoCompleteOptions options, bool enabled)
		{
			if (owner == null) {
				throw new ArgumentNullException("owner");
			}
			if (component == null) {
				throw new ArgumentNullException("component");
			}
			
			// A missing factory, or a factory that accepts the component and then returns null,
			// both throw, so a manager is never built without a wrapper.
			IComponentWrapperFactory factory = LookupComponentWrapperFactory(component, owner.DesignMode);
			if (factory == null) {
				throw new ArgumentException(Res.GetString("Err_NoComponentWrapperFactory", component.GetType().FullName));
			}
			
			IComponentWrapper wrapper = factory.WrapComponent(component, owner.DesignMode);
			if (wrapper == null) {
				throw new InvalidOperationException(Res.GetString("Err_ComponentWrapperFactoryReturnedNull", factory.GetType().FullName, component.GetType().FullName));
			}
			
			return new ComponentManager(owner, wrapper, stringSource, @namespace, options, enabled);
		}

		private ComponentManager(FormManager owner, IComponentWrapper wrapper, object stringSource, string @namespace, AutoCompleteOptions options, bool enabled)
		{
			if (wrapper == null) {
				throw new ArgumentNullException("wrapper");
			}
			// Construction rejects null, unlike the StringSource setter, which maps null to
			// EmptyStringSource.Instance.
			if (stringSource == null) {
				throw new ArgumentNullException("stringSource");
			}
			
			this._Owner = owner;
			
			this._Wrapper = wrapper;
			// These three subscriptions are removed again in DisposeManagedResources.
			_Wrapper.ComponentDisposed += new EventHandler(OnWrappedComponentDisposed);
			_Wrapper.EditControlHandleCreated += new EventHandler(OnWrappedEditControlHandleRecreated);
			_Wrapper.ComponentValidated += new EventHandler(OnWrappedComponentValidated);
			
			_StringSource = stringSource;

			_Namespace = @namespace;
			if (_Namespace == null)
				_Namespace = "";
			
			_Options = options;
			_Enabled = enabled;

			// Gives the wrapper this manager, which the wrapper keeps as Manager and later uses,
			// for example to set Enabled.
			_Wrapper.Initialize(this);
		}

		/// <summary>
		/// Releases managed and unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if (_IsDisposed)
				return;

			// Errors while detaching or releasing are traced, not thrown, and the instance is
			// marked disposed either way.
			try {
				DisposeManagedResources();
				DisposeUnmanagedResources();
			}
			catch (Exception ex)
			{
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}

			// The flag is set only after the release, because ReleaseAutoComplete calls
			// CheckDisposed and would throw if the flag were already set.
			this._IsDisposed = true;
			GC.SuppressFinalize(this);
		}

		protected void CheckDisposed()
		{
			if (_IsDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}
		}

		protected void DisposeManagedResources()
		{
			// Removing a newly created delegate works because delegate equality compares the
			// target and the method.
			_Wrapper.ComponentDisposed -= new EventHandler(OnWrappedComponentDisposed);
			_Wrapper.EditControlHandleCreated -= new EventHandler(OnWrappedEditControlHandleRecreated);
			_Wrapper.ComponentValidated -= new EventHandler(OnWrappedComponentValidated);
		}

		protected void DisposeUnmanagedResources()
		{
			((IComponentManager)this).ReleaseAutoComplete();
		}

		void ISupportInitialize.BeginInit()
		{
			
		}

		void ISupportInitialize.EndInit()
		{
			// This is the first point at which the COM object may be built; at design time the
			// runtime-only check makes the call do nothing.
			EnsureAutoCompleteObjectInitializedRuntimeOnly();
		}
		
		IComponent IComponentManager.Component {
			get {
				return _Wrapper.Component;
			}
		}

		object IComponentManager.StringSource {
			get {
				// Reports the empty source as null, so a caller who assigned null reads null back.
				if (_StringSource == EmptyStringSource.Instance) 
					return null;
				return _StringSource;
			}
			set {
				CheckDisposed();
				
				if (value == null) {
					value = EmptyStringSource.Instance;
				}

				// In the designer, or before the owner's EndInit, the value is only stored. If it
				// is a RegistryStringSource, it is then replaced by a new one built with this
				// manager's current namespace.
				if (DesignTime || !_Owner.EndInitCalled) {
					_StringSource = value;
					RecreateRegistryStringSource();
					return;
				}

				// Once the COM object is live, the source can be swapped only when the list is the
				// adapter and both the old and new sources are IStringSource. Reset then points
				// the existing adapter at the new source without rebuilding the COM object. A list
				// from an ISystemStringSource cannot be changed at runtime.
				if (_AutoCompleteObjectInitalized) {
					if (!(_AutoCompleteList is StringSourceACListAdapter)){
						throw new InvalidOperationException(Res.GetString("Err_NoRTCustomStringSource"));
					}
					if (!(_StringSource is IStringSource)) {
						throw new InvalidCastException(Res.GetString("Err_NoRTIStringSource"));
					}
					if (!(value is IStringSource)) {
						throw new InvalidCastException(Res.GetString("Err_NoRTIStringSource"));
					}

					_StringSource = value;
					((StringSourceACListAdapter)_AutoCompleteList).Reset((IStringSource)_StringSource);
				}
				else {
					// Not yet initialized: this drops any list built from the old source, so
					// EnsureAutoCompleteObjectInitialized builds one from the new value.
					ReleaseAutoCompleteList();
					
					_StringSource = value;
					EnsureAutoCompleteObjectInitialized();
				}
			}
		}

		string IComponentManager.Namespace {
			get {
				return _Namespace;
			}
			set {
				CheckDisposed();
				
				// At runtime the namespace is fixed once the COM object is initialized. Otherwise
				// it is stored, and a registry source is rebuilt with it.
				if (Runtime && _AutoCompleteObjectInitalized) {
					throw new InvalidOperationException("Namespace cannot be set at runtime. Set the StringSource instead.");
				}

				SetNamespace(value);
				RecreateRegistryStringSource();
			}
		}

		/// <summary>
		/// Like the constructor, stores null as an empty string. Unlike the Namespace setter, it
		/// neither checks state nor rebuilds the registry source.
		/// </summary>
		internal void SetNamespace(string value)
		{
			if (value == null) {
				value = "";
			}
			_Namespace = value;
		}
		
		AutoCompleteOptions IComponentManager.Options {
			get {
				return this._Options;
			}
			set {
				CheckDisposed();
				
				// An unchanged value returns early, which avoids a COM call.
				if (value == this._Options) {
					return;
				}

				this._Options = value;

				// Before EndInit or at design time the value is only stored. Otherwise this may
				// first build the COM object and then applies the options to it; if the build
				// fails, nothing is applied.
				if (_Owner.EndInitCalled && EnsureAutoCompleteObjectInitializedRuntimeOnly())
				{
					_AutoCompleteObject.SetOptions(this._Options);
				}
			}
		}

		bool IComponentManager.Enabled {
			get {
				return this._Enabled;
			}
			set {
				CheckDisposed();
				
				if (this._Enabled == value) {
					return;
				}
				
				this._Enabled = value;
				
				if (_Owner.EndInitCalled && EnsureAutoCompleteObjectInitializedRuntimeOnly())
				{
					// Enable takes an int, so true becomes 1 and false becomes 0.
					_AutoCompleteObject.Enable(Convert.ToInt32(this._Enabled));
				}
			}
		}

		/// <summary>
		/// Releases the <see cref="AutoCompleteClass"/> object and the string source list (if required),
		/// e.g. to allow modification of the list's data.
		/// </summary>
		void IComponentManager.ReleaseAutoComplete()
		{
			CheckDisposed();
			
			// Both the object and the list are released and the flag is cleared, so the next
			// Ensure call rebuilds all of them.
			ReleaseAutoCompleteObject();
			ReleaseAutoCompleteList();
			_AutoCompleteObjectInitalized = false;
		}

		/// <summary>
		/// Adds the contents of the wrapped control to the <see cref="IStringSource"/>,
		/// and saves the modified source.
		/// </summary>
		void IComponentManager.UpdateStringSource()
		{
			CheckDisposed();
			
			if (Common.Switch.TraceVerbose) {
				Trace.WriteLine(this.GetType().Name + ".UpdateStringSource: Entry", Common.TraceCategory);
			}
			
			// The getter maps the empty source to null, which is not an IStringSource, so an unset
			// source also returns here.
			if (DesignTime) {
				return;
			}
			if (!(((IComponentManager)this).StringSource is IStringSource)) {
				return;
			}

			if (Common.Switch.TraceVerbose) {
				Trace.WriteLine(this.GetType().Name + ".UpdateStringSource: Calling IStringSource", Common.TraceCategory);
			}

			try {
				IStringSource stringsource = (IStringSource)((IComponentManager)this).StringSource;
				// The text comes from IControlText when the wrapper implements it, and otherwise
				// from the edit control.
				stringsource.AddString(GetControlText(_Wrapper));
				stringsource.Save();
			}
			catch (Exception ex) {
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
				// The error is logged and rethrown; OnWrappedComponentValidated catches it.
				throw ex;
			}
		}

		/// <summary>
		/// Indicates whether the specified control can be extended, e.g. by an
		/// <see cref="QuabeTro.Windows.Forms.AutoComplete.FormManager"/> object.
		/// </summary>
		/// <param name="extendee">The control to consider for extension.</param>
		/// <returns><b>true</b> if the specified control can be extended;
		/// otherwise, <b>false</b>.</returns>
		internal static bool CanExtend(object extendee, bool designMode)
		{
			// Objects that are not components, and components that no registered factory accepts
			// in the given mode, cannot be extended.
			if (!(extendee is System.ComponentModel.IComponent)) {
				return false;
			}
			return LookupComponentWrapperFactory((System.ComponentModel.IComponent)extendee, designMode) != null;
		}

		// Properties

		/// <summary>
		/// Indicates whether the Owner is in run-time mode.
		/// </summary>
		/// <returns><b>true</b> if the Owner is in run-time mode;
		/// otherwise, <b>false</b>.</returns>
		private bool Runtime {
			get {
				return !_Owner.DesignMode;
			}
		}

		/// <summary>
		/// Indicates whether the Owner is in design-time mode.
		/// </summary>
		/// <returns><b>true</b> if the Owner is in design-time mode;
		/// otherwise, <b>false</b>.</returns>
		private bool DesignTime {
			get {
				return (_Owner.DesignMode);
			}
		}

		// Methods
		private void RecreateRegistryStringSource()
		{
			// Only an existing RegistryStringSource is replaced; a source of any other type is
			// left as it is.
			if (_StringSource is RegistryStringSource)
			{
				this._StringSource = new RegistryStringSource(_Namespace);
			}
		}

		private static string GetControlText(IComponentWrapper wrapper)
		{
			if (wrapper is IControlText)
				return ((IControlText)wrapper).Text;

			return wrapper.GetEditControlText();
		}

		/// <summary>
		/// Creates the AutoCompleteClass object
		/// </summary>
		private bool EnsureAutoCompleteObjectCreated()
		{
			// Creates the object only when it is missing; the result is true whenever an object
			// exists.
			if (_AutoCompleteObject == null) {
				return CreateAutoCompleteObject();
			}
			return this._AutoCompleteObject != null;
		}

		/// <summary>
		/// Initializes the AutoCompleteClasss object at runtime.
		/// </summary>
		private bool EnsureAutoCompleteObjectInitializedRuntimeOnly()
		{
			// Always false at design time, so no COM object is ever created there.
			if (!Runtime || !EnsureAutoCompleteObjectInitialized()) 
				return false;
			return true;
		}
		
		/// <summary>
		/// Ensures that the wrapped control has an assigned <see cref="IComponentManager"/>,
		/// and that this instance is initialized.
		/// </summary>
		/// <returns><b>true</b> on success, otherwise <b>false</b>.</returns>
		private bool EnsureAutoCompleteObjectInitialized()
		{
			// The steps run in order: the object, then the list (an already built list is kept),
			// then InitializeAutoCompleteObject, whose result is returned. Any step that fails
			// returns false without throwing.
			if (_AutoCompleteObjectInitalized) {
				return true;
			}
			if (!EnsureAutoCompleteObjectCreated())
			{
				return false;
			}
			if (_AutoCompleteList == null && !CreateAutoCompleteList())
			{
				return false;
			}

			return InitializeAutoCompleteObject();
		}

		private bool CreateAutoCompleteObject()
		{
			try {
				if (Common.Switch.TraceVerbose) {
					Trace.WriteLine(this.GetType().FullName + ".CreateAutoCompleteObject: Entry", Common.TraceCategory);
				}
				// If COM activation fails, the exception lands in the catch and the method returns
				// false.
				_AutoCompleteObject = new Interop.AutoCompleteClass();

				if (Common.Switch.TraceVerbose) {
					Trace.WriteLine(this.GetType().FullName + ".CreateAutoCompleteObject: Object created", Common.TraceCategory);
				}
				return this._AutoCompleteObject != null;
			}
			catch (Exception ex) {
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
				return false;
			}
		}

		private bool CreateAutoCompleteList()
		{
			try {
				if (Common.Switch.TraceVerbose) {
					Trace.WriteLine(this.GetType().FullName + ".CreateAutoCompleteList: Entry", Common.TraceCategory);
				}

				// ISystemStringSource is tested first, so a source that implements both interfaces
				// supplies its own list. An IStringSource is loaded before it is wrapped, and any
				// other type leaves the list null and returns false.
				if (((IComponentManager)this).StringSource is ISystemStringSource) {
					_AutoCompleteList = ((ISystemStringSource)((IComponentManager)this).StringSource).List;
				}
				else if (((IComponentManager)this).StringSource is IStringSource) {
					((IStringSource)((IComponentManager)this).StringSource).Load();
					_AutoCompleteList = new StringSourceACListAdapter((IStringSource)((IComponentManager)this).StringSource);
				}
				else if (Common.Switch.TraceVerbose) {
					Trace.WriteLine(this.GetType().Name + ".CreateAutoCompleteList: Unsupported string source " + ((IComponentManager)this).StringSource.GetType().FullName, Common.TraceCategory);
				}
				
				return _AutoCompleteList != null;
			}
			catch (Exception ex) {
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
				return false;
			}
		}

		private void ReleaseAutoCompleteObject()
		{
			// IsComObject keeps ReleaseComObject from being called on a managed object.
			if (this._AutoCompleteObject != null && System.Runtime.InteropServices.Marshal.IsComObject(this._AutoCompleteObject))
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(this._AutoCompleteObject);
			}
			this._AutoCompleteObject = null;
		}

		private void ReleaseAutoCompleteList()
		{
			// The adapter is a managed object and is only dropped. Only a list taken from an
			// ISystemStringSource that is a COM object is released.
			if (_AutoCompleteList != null && !(_AutoCompleteList is StringSourceACListAdapter) && System.Runtime.InteropServices.Marshal.IsComObject(_AutoCompleteList))
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(_AutoCompleteList);
			}

			_AutoCompleteList = null;
		}

		// Event Handling
		
		private void OnWrappedComponentDisposed(object sender, EventArgs e)
		{
			// Once the control is gone, this detaches from the wrapper and releases the COM object
			// and list.
			try {
				Dispose();
				_ComponentDisposed = true;
			}
			catch (Exception ex)
			{
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}
		}

		private void OnWrappedComponentValidated(object sender, EventArgs e)
		{
			try {
				// Runs only at runtime when the owner has AutoSaveStrings set. A failure is
				// traced, not rethrown, so the control's validation goes on.
				if (Runtime && _Owner.AutoSaveStrings) {
					((IComponentManager)this).UpdateStringSource();
				}
			}
			catch (Exception ex)
			{
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}
		}
		
		private void OnWrappedEditControlHandleRecreated(object sender, EventArgs e)
		{
			try {
				if (Common.Switch.TraceVerbose) {
					Trace.WriteLine(this.GetType().Name + ".OnWrappedEditControlHandleRecreated: Entry", Common.TraceCategory);
				}

				// Skipped at design time and while _InitializingAutoCompleteObject is set.
				if (DesignTime || _InitializingAutoCompleteObject) {
					return;
				}
				
				if (Common.Switch.TraceVerbose) {
					Trace.WriteLine(this.GetType().Name + ".OnWrappedEditControlHandleRecreated: Recreating AC support", Common.TraceCategory);
				}

				((IComponentManager)this).ReleaseAutoComplete();
				EnsureAutoCompleteObjectInitialized();

				if (Common.Switch.TraceVerbose) {
					Trace.WriteLine(this.GetType().Name + ".OnWrappedEditControlHandleRecreated: Exit success", Common.TraceCategory);
				}
			}
			catch (Exception ex)
			{
				if (Common.Switch.TraceError)
				{
					Trace.WriteLine(ex.ToString(), Common.TraceCategory);
				}
			}
		}
	}
}
