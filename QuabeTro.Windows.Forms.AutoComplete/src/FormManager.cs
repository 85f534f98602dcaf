/*
 * An extender component that adds Enabled, Options, StringSource and Namespace properties to other
 * components on a form, keeping one IComponentManager per extended component. Getters create a
 * manager with default settings only in design mode, while setters always create one, so at run
 * time only components with a property assigned are managed. A new manager starts with a
 * RegistryStringSource keyed by the component's site name. A data object assigned as a string
 * source is wrapped in DataStringSource unless it already is a string source. BeginInit, EndInit
 * and Dispose are forwarded to every manager, a static cache of weak references tracks live
 * instances, and a static AssemblyResolve handler locates the design assembly.
 */
using Microsoft.Win32;
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [ProvideProperty("Namespace", typeof(IComponent)), ProvideProperty("Options", typeof(IComponent)), ProvideProperty("Enabled", typeof(IComponent)), ToolboxBitmap(typeof(FormManager), "FormManagerBitmap.bmp"), ToolboxItem(true), Designer("QuabeTro.Windows.Forms.AutoComplete.Design.FormManagerDesigner, " + Common.DesignerAssemblyName), ProvideProperty("StringSource", typeof(IComponent))]
    public sealed class FormManager : Component, IExtenderProvider, ISupportInitialize, IFormManagerService
    {
        /// <summary>
        /// Maps each extended component to its manager. Entries are added only by
        /// CreateAndStoreDefaultComponentManager and are cleared on dispose.
        /// </summary>
        private Hashtable _ComponentManagers;

        [Category(Common.DesignerCategory), Description("Gets or sets an indication whether the text of the supported component should be saved automatically to the associated string source in response to the Validated event."), DefaultValue(DefaultAutoSaveStrings)]
        public bool AutoSaveStrings
        {
            get
            {
                return this._AutoSaveStrings;
            }
            set
            {
                this._AutoSaveStrings = value;
            }
        }

        [Description("Saves the current text in all supported components into the associated string sources.")]
        public void UpdateStringSources()
        {
            // A failure in one manager is traced and the loop continues, so the remaining string
            // sources are still updated.
            foreach (IComponentManager manager in this._ComponentManagers.Values)
            {
                try
                {
                    manager.UpdateStringSource();
                }
                catch (Exception exception)
                {
                    if (Common.Switch.TraceError)
                    {
                        Trace.WriteLine(exception.ToString(), Common.TraceCategory);
                    }
                }
            }
        }

        [Description("Saves the current text in the component into the associated string source.")]
        public void UpdateStringSource(IComponent ctl)
        {
            if (ctl == null)
            {
                throw new ArgumentNullException("ctl");
            }
            // At run time a component that never had an extender property set has no manager, so
            // it is rejected here.
            IComponentManager manager = this.EnsureComponentManagerDesignOnly(ctl);
            if (manager == null)
            {
                throw new InvalidOperationException("The component is not AutoComplete enabled.");
            }
            manager.UpdateStringSource();
        }

        [Description("Sets or returns a flag indicating whether the component should be AutoComplete-enabled."), EditorBrowsable(EditorBrowsableState.Always), Category(Common.DesignerCategory), DefaultValue(DefaultEnabled)]
        public bool GetEnabled(IComponent ctl)
        {
            // At run time an unmanaged component reports false even though DefaultEnabled is true,
            // because no manager is created just to answer.
            IComponentManager manager = this.EnsureComponentManagerDesignOnly(ctl);
            if ((manager == null) || !manager.Enabled)
            {
                return false;
            }
            return true;
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        public void SetEnabled(IComponent ctl, bool value)
        {
            // Setters always create the manager, so assigning any of these properties in
            // initialization code is what makes a component managed at run time.
            IComponentManager manager = this.EnsureComponentManager(ctl);
            manager.Enabled = value;
        }

        [Description("Sets or returns the various AutoComplete options in effect for this component."), Category(Common.DesignerCategory), EditorBrowsable(EditorBrowsableState.Always), Editor("QuabeTro.Windows.Forms.AutoComplete.Design.OptionsEditor, " + Common.DesignerAssemblyName, typeof(System.Drawing.Design.UITypeEditor))]
        public AutoCompleteOptions GetOptions(IComponent ctl)
        {
            IComponentManager manager = this.EnsureComponentManagerDesignOnly(ctl);
            if (manager != null)
            {
                return manager.Options;
            }
            // The zero value of the enum, not DefaultOptions, for unmanaged components at run
            // time.
            return default(AutoCompleteOptions);
        }

        private bool ShouldSerializeOptions(IComponent ctl)
        {
            IComponentManager manager = this.GetComponentManager(ctl);
            if (manager == null)
            {
                return false;
            }
            // Options are written out only when they differ from AutoSuggest | UpDownKeyDropsList.
            return (manager.Options != DefaultOptions);
        }

        private void ResetOptions(IComponent ctl)
        {
            IComponentManager manager = this.GetComponentManager(ctl);
            if (manager != null)
            {
                manager.Options = DefaultOptions;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        public void SetOptions(IComponent ctl, AutoCompleteOptions value)
        {
            IComponentManager manager = this.EnsureComponentManager(ctl);
            manager.Options = value;
        }

        [Description("Sets or returns the source of AutoComplete strings for the component."), EditorBrowsable(EditorBrowsableState.Always), Category(Common.DesignerCategory), Editor("QuabeTro.Windows.Forms.AutoComplete.Design.StringSourceEditor, " + Common.DesignerAssemblyName, typeof(System.Drawing.Design.UITypeEditor))]
        public object GetStringSource(IComponent ctl)
        {
            IComponentManager manager = this.EnsureComponentManagerDesignOnly(ctl);
            if (manager == null)
            {
                return null;
            }
            // Returns the list resolved from the data object rather than the wrapper, and that
            // list may differ from the object originally assigned.
            if (manager.StringSource is DataStringSource)
            {
                return ((DataStringSource)manager.StringSource).List;
            }
            return manager.StringSource;
        }

        private bool ShouldSerializeStringSource(IComponent ctl)
        {
            IComponentManager manager = this.GetComponentManager(ctl);
            if (manager == null)
            {
                return false;
            }
            if (manager.StringSource == null)
            {
                return false;
            }
            // A registry source is the default given to every new manager, so only other source
            // types are serialized.
            return !(manager.StringSource is RegistryStringSource);
        }

        private void ResetStringSource(IComponent ctl)
        {
            IComponentManager manager = this.GetComponentManager(ctl);
            if (manager != null)
            {
                // Restores the default source, keyed by the manager's current namespace.
                manager.StringSource = new RegistryStringSource(manager.Namespace);
            }
        }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public object SetStringSource(IComponent ctl, object value)
        {
            // A null data member is treated as empty by DataStringSource, so the items themselves
            // supply the strings; the return value is always null.
            this.SetStringSource(ctl, value, null);
            return null;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Always)]
        public void SetStringSource(IComponent component, object dataSource, string dataMember)
        {
            IComponentManager manager = this.EnsureComponentManager(component);
            // String sources are used as given. Any other object must bind to a list, or
            // DataStringSource throws (ArgumentNullException for null).
            if ((dataSource is IStringSource) || (dataSource is ISystemStringSource))
            {
                manager.StringSource = dataSource;
            }
            else
            {
                manager.StringSource = new DataStringSource(dataSource, dataMember);
                // The namespace becomes the data member exactly as passed, for example
                // "Customers.Name", not just the final segment.
                if (manager is ComponentManager)
                {
                    ((ComponentManager)manager).SetNamespace(dataMember);
                }
            }
        }

        [Description("The qualifier used to store user-entered strings. All components with equal Namespace value share the same set of strings."), EditorBrowsable(EditorBrowsableState.Advanced), Category(Common.DesignerCategory)]
        public string GetNamespace(IComponent ctl)
        {
            IComponentManager manager = this.EnsureComponentManagerDesignOnly(ctl);
            if (manager != null)
            {
                return manager.Namespace;
            }
            return null;
        }

        private void ResetNamespace(IComponent ctl)
        {
            IComponentManager manager = this.EnsureComponentManagerDesignOnly(ctl);
            // Resets the namespace to the component's site name; a component without a named site
            // keeps its current value.
            if (((manager != null) && (ctl.Site != null)) && (ctl.Site.Name != null))
            {
                manager.Namespace = ctl.Site.Name;
            }
        }

        private bool ShouldSerializeNamespace(IComponent ctl)
        {
            // Namespace is always serialized, even when it equals the site-name default.
            return true;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void SetNamespace(IComponent ctl, string value)
        {
            IComponentManager manager = this.EnsureComponentManager(ctl);
            manager.Namespace = value;
        }

        IComponentManager IFormManagerService.LookupComponentManager(object component)
        {
            // Components this provider can't extend get null instead of a new manager.
            if (!((IExtenderProvider)this).CanExtend(component))
            {
                return null;
            }
            return this.EnsureComponentManager((IComponent)component);
        }

        IComponentManager[] IFormManagerService.GetComponentManagersWithStringSourceType(Type stringSourceType)
        {
            ArrayList managers = new ArrayList();
            foreach (IComponentManager manager in this._ComponentManagers.Values)
            {
                // A null type selects every manager; otherwise a manager is selected when its
                // source is of that type or a subtype.
                if ((stringSourceType == null) || stringSourceType.IsAssignableFrom(manager.StringSource.GetType()))
                {
                    managers.Add(manager);
                }
            }
            IComponentManager[] result = new IComponentManager[managers.Count];
            managers.CopyTo(result);
            return result;
        }

        bool IFormManagerService.DesignMode
        {
            get
            {
                return this.DesignMode;
            }
        }

        bool IFormManagerService.SuppressModalUI
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        object IFormManagerService.Execute(string command, object @params)
        {
            return null;
        }

        private IComponentManager GetComponentManager(IComponent ctl)
        {
            return (IComponentManager)this._ComponentManagers[ctl];
        }

        void ISupportInitialize.BeginInit()
        {
            foreach (IComponentManager manager in this._ComponentManagers.Values)
            {
                ((ISupportInitialize)manager).BeginInit();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void EndInit()
        {
            // The flag is set before forwarding, so EndInitCalled reads true even if a manager's
            // EndInit throws.
            _EndInitCalled = true;
            foreach (IComponentManager manager in this._ComponentManagers.Values)
            {
                ((ISupportInitialize)manager).EndInit();
            }
        }

        bool IExtenderProvider.CanExtend(object extendee)
        {
            // The decision belongs to ComponentManager, which also receives whether this provider
            // is in design mode.
            return ComponentManager.CanExtend(extendee, this.DesignMode);
        }

        private IComponentManager EnsureComponentManager(IComponent component)
        {
            IComponentManager manager = this.GetComponentManager(component);
            if (manager == null)
            {
                manager = this.CreateAndStoreDefaultComponentManager(component);
            }
            return manager;
        }

        private IComponentManager EnsureComponentManagerDesignOnly(IComponent component)
        {
            IComponentManager manager = this.GetComponentManager(component);
            // Creating a manager only in design mode lets the property grid show defaults without
            // managing every component at run time.
            if ((manager == null) && this.DesignMode)
            {
                manager = this.CreateAndStoreDefaultComponentManager(component);
            }
            return manager;
        }

        private IComponentManager CreateAndStoreDefaultComponentManager(IComponent component)
        {
            IComponentManager manager;
            // A component without a site gets an empty namespace.
            string ns = "";
            if (component.Site != null)
            {
                ns = component.Site.Name;
            }
            manager = ComponentManager.Create(this, component, new RegistryStringSource(ns), ns, DefaultOptions, DefaultEnabled);
            // Hashtable.Add throws on a duplicate key. Both callers check GetComponentManager
            // first, so each component gets at most one manager.
            this._ComponentManagers.Add(component, manager);
            return manager;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Any exception from the base class or a manager is traced and swallowed, so
                // Dispose itself does not throw.
                base.Dispose(disposing);
                if (disposing)
                {
                    foreach (IComponentManager manager in this._ComponentManagers.Values)
                    {
                        ((IDisposable)manager).Dispose();
                    }
                    this._ComponentManagers.Clear();
                    // Removes this instance from the static cache of live FormManagers.
                    _Instances.Remove(this);
                }
            }
            catch (Exception exception)
            {
                if (Common.Switch.TraceError)
                {
                    Trace.WriteLine(exception.ToString(), Common.TraceCategory);
                }
            }
        }

        private bool _AutoSaveStrings;
        private const bool DefaultAutoSaveStrings = true;
        /// <summary>
        /// Used for new managers, for ShouldSerializeOptions and for ResetOptions.
        /// </summary>
        private const AutoCompleteOptions DefaultOptions = AutoCompleteOptions.AutoSuggest | AutoCompleteOptions.UpDownKeyDropsList;
        private const bool DefaultEnabled = true;
        /// <summary>
        /// Static list of weak references to every FormManager constructed in the AppDomain.
        /// </summary>
        private static InstanceCache _Instances;
        private bool _EndInitCalled;
        /// <summary>
        /// Ensures the missing-design-assembly message is handled at most once per AppDomain.
        /// </summary>
        private static bool _NoDesignerDlgShown;
        static private bool SuppressModalUIStatic
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public FormManager() : this(null)
        {
        }

        public FormManager(IContainer container)
        {
            this._ComponentManagers = new Hashtable();
            this._AutoSaveStrings = DefaultAutoSaveStrings;
            // Registered before joining the container; the cache's Add also prunes instances that
            // have been collected.
            _Instances.Add(this);
            if (container != null)
            {
                container.Add(this);
            }
            if (Common.Switch.TraceVerbose)
            {
                Trace.WriteLine(this.GetType().Name + "..ctor", Common.TraceCategory);
            }
        }

        static private void CheckNagDialogDisplay()
        {
        }

        static private void OnEvalTimerTick(object sender, EventArgs e)
        {
        }

        static private void RegisterNagScreenDisplayRequest()
        {
        }

        static private void DisplayNagScreen()
        {
        }

        public bool EndInitCalled
        {
            get
            {
                return this._EndInitCalled;
            }
        }

        /// <summary>
        /// Exposes the protected Component.DesignMode to the rest of the assembly, including the
        /// IFormManagerService implementation.
        /// </summary>
        internal new bool DesignMode { get { return base.DesignMode; } }

        static FormManager()
        {
            // The cache is created before the handler is attached, so a failure to attach is only
            // traced and still leaves the cache usable.
            FormManager._Instances = new InstanceCache();
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(FormManager.OnAssemblyResolve);
            }
            catch (Exception exception)
            {
                if (Common.Switch.TraceError)
                {
                    Trace.WriteLine(exception.ToString(), Common.TraceCategory);
                }
            }
        }

        /// <summary>
        /// Handles only requests whose name contains the design assembly's partial name followed by
        /// a comma. Every other request returns null, so normal resolution continues.
        /// </summary>
        static private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly outAssembly = null;
            try
            {
                // Lowercased because the constant is lowercase, which makes the match
                // case-insensitive.
                string name = args.Name.ToLower();
                if (name.IndexOf(Common.DesignAssemblyPartialNameLowerCase + ",") >= 0)
                {
                    // The folder comes from the InstallDir user setting and defaults to this
                    // assembly's own directory.
                    string installDir = Common.GetUserSetting("InstallDir", Path.GetDirectoryName(typeof(FormManager).Assembly.Location));
                    string designAssemblyPath = Path.Combine(installDir, Common.DesignAssemblyPartialNameLowerCase + ".dll");
                    try
                    {
                        outAssembly = Assembly.LoadFrom(designAssemblyPath);
                    }
                    catch (Exception exception)
                    {
                        if (Common.Switch.TraceError)
                        {
                            Trace.WriteLine(exception.ToString(), Common.TraceCategory);
                        }
                    }
                    if (outAssembly != null)
                    {
                        return outAssembly;
                    }
                    else if (!_NoDesignerDlgShown)
                    {
                        // The message is skipped when the SuppressNoDesignerMsg setting equals
                        // "yes" in any case. The default "no" shows it.
                        if (string.Compare(Common.GetUserSetting("SuppressNoDesignerMsg", "no"), "yes", true) != 0)
                        {
                            FormManager.SuppressModalUIStatic = true;
                            Interaction.MsgBox(Res.GetString("Err_NoDesignAssembly", AppDomain.CurrentDomain.BaseDirectory), MsgBoxStyle.Exclamation | MsgBoxStyle.OkOnly | MsgBoxStyle.SystemModal, null);
                            FormManager.SuppressModalUIStatic = false;
                        }
                        // Set even when the message was suppressed, so later requests return null
                        // without asking again.
                        _NoDesignerDlgShown = true;
                        return null;
                    }
                }
                return null;
            }
            catch (Exception exception)
            {
                if (Common.Switch.TraceError)
                {
                    Trace.WriteLine(exception.ToString(), Common.TraceCategory);
                }
            }
            return outAssembly;
        }

        /// <summary>
        /// Weak references let the cache list FormManagers without keeping abandoned ones alive.
        /// </summary>
        private class InstanceCache : IEnumerable
        {
            private ArrayList _List;

            public InstanceCache()
            {
                this._List = new ArrayList();
            }

            public void Add(FormManager fm)
            {
                // Pruning on every Add keeps the list from filling up with dead references.
                this.Collect();
                this._List.Add(new WeakReference(fm));
            }

            public void Remove(FormManager fm)
            {
                int index = this.IndexOf(fm);
                this._List.RemoveAt(index);
            }

            public bool Contains(FormManager fm)
            {
                return (this.IndexOf(fm) >= 0);
            }

            private int IndexOf(FormManager fm)
            {
                int i = 0;
                foreach (WeakReference wr in this._List)
                {
                    // Compares object identity, skipping references whose target has been
                    // collected.
                    if ((wr.Target != null) && (wr.Target == fm))
                    {
                        return i;
                    }
                    i++;
                }
                return -1;
            }

            private void Collect()
            {
                // Dead entries are gathered first and removed afterwards, because an ArrayList
                // can't be modified while it is being enumerated.
                ArrayList l = new ArrayList();
                foreach (WeakReference wr in this._List)
                {
                    if (wr.Target == null)
                    {
                        l.Add(wr);
                    }
                }
                foreach (WeakReference wr in l)
                {
                    this._List.Remove(wr);
                }
            }

            public IEnumerator GetEnumerator()
            {
                // Enumerates a snapshot of live targets. This holds strong references for the
                // duration and allows the cache to change during iteration.
                ArrayList l = new ArrayList();
                foreach (WeakReference wr in this._List)
                {
                    if (wr.Target != null)
                    {
                        l.Add(wr.Target);
                    }
                }
                return l.GetEnumerator();
            }
        }
    }
}
