/*
 * Adapts a bindable data object into the read-only IStringSource used for suggestions. The
 * constructor resolves the object into an IList through the BindingContext of a short-lived form,
 * and splits a dotted data member into a navigation path and a final property name. That property
 * is looked up lazily, from the list's ITypedList schema or from its first item, and then cached.
 * Count and the indexer repeat the lookup until it succeeds. Reads never throw: a failure is
 * traced and becomes 0 or an empty string, and the add, remove, load and save members do nothing.
 */
using Microsoft.Win32;
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    internal class DataStringSource : IStringSource
    {
        /// <summary>
        /// List resolved from the data source; SetupDataSource throws if it is null, so it is set
        /// whenever an instance exists.
        /// </summary>
        private IList _List;
        /// <summary>
        /// Cached descriptor for the final member name. It stays null while the name is empty or
        /// not yet resolvable, and then items are converted directly.
        /// </summary>
        private PropertyDescriptor _DataMemberProperty;
        /// <summary>
        /// Only the segment after the last dot once ExtractList has run; an empty value means the
        /// list items themselves are the strings.
        /// </summary>
        private string _DataMemberName;

        public int Count
        {
            get
            {
                int count;
                try
                {
                    // The lookup can throw for an unknown member name; that is caught below, so a
                    // bad member shows no suggestions instead of failing the caller.
                    this.EnsureDataMemberInitialized();
                    count = this._List.Count;
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.ToString());
                    count = 0;
                }
                return count;
            }
        }

        public IList List
        {
            get
            {
                return this._List;
            }
        }

        public DataStringSource(object dataSource) : this(dataSource, null)
        {
        }

        public DataStringSource(object dataSource, string dataMember)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }
            // Normalizing null to empty lets ExtractList and EnsureDataMemberInitialized call
            // LastIndexOf and Length without null checks.
            if (dataMember == null)
            {
                dataMember = "";
            }
            this.SetupDataSource(dataSource, dataMember);
        }

        private void SetupDataSource(object dataSource, string dataMember)
        {
            this._DataMemberName = dataMember;
            // ExtractList rewrites the field through ref, so "Orders.Name" leaves just "Name"
            // here.
            this._List = this.ExtractList(dataSource, ref this._DataMemberName);
            if (this._List == null)
            {
                throw new ArgumentException(Res.GetString("Err_InvalidDataSource"));
            }
            // A wrong member name fails at construction when the list is typed or already has
            // items; for an empty untyped list the check waits for the first read.
            this.EnsureDataMemberInitialized();
        }

        private IList ExtractList(object dataSource, ref string dataMember)
        {
            IList l;
            // A fresh form supplies a BindingContext, so a CurrencyManager can be obtained without
            // an existing form. It is disposed in the finally block even if the lookup throws,
            // while the returned list stays usable.
            Form tempForm = new Form();
            try
            {
                CurrencyManager cm;
                // dot > 0 means a name with no dot, or one whose only dot comes first, binds the
                // whole source. For "Customers.Orders.Date" the last dot is at 16, so the path
                // "Customers.Orders" is bound and the member becomes "Date".
                int dot = dataMember.LastIndexOf('.');
                if (dot > 0)
                {
                    cm = (CurrencyManager)tempForm.BindingContext[dataSource, dataMember.Substring(0, dot)];
                    dataMember = dataMember.Substring(dot + 1);
                }
                else
                {
                    cm = (CurrencyManager)tempForm.BindingContext[dataSource];
                }
                l = cm.List;
            }
            finally
            {
                if (tempForm != null)
                {
                    tempForm.Dispose();
                }
            }
            return l;
        }

        /// <summary>
        /// Returns the IListSource's list, the object itself if it is an IList, and null for
        /// anything else.
        /// </summary>
        private IList GetListFromDataSource(object dataSource)
        {
            if (dataSource is IListSource)
            {
                return ((IListSource)dataSource).GetList();
            }
            if (dataSource is IList)
            {
                return (IList)dataSource;
            }
            return null;
        }

        private PropertyDescriptorCollection GetListProperties(IList list)
        {
            return this.GetListProperties(list, null);
        }

        /// <summary>
        /// A typed list describes its own item properties, and the accessors select a nested list.
        /// Otherwise the properties of the list object itself are returned.
        /// </summary>
        private PropertyDescriptorCollection GetListProperties(IList list, PropertyDescriptor[] listAccessors)
        {
            PropertyDescriptorCollection props;
            if (list is ITypedList)
            {
                props = ((ITypedList)list).GetItemProperties(listAccessors);
            }
            else
            {
                props = TypeDescriptor.GetProperties(list);
            }
            return props;
        }

        private void EnsureDataMemberInitialized()
        {
            object o;
            // An empty member name means the items are converted as they are, so there is nothing
            // to resolve.
            if (this._DataMemberName.Length == 0)
            {
                return;
            }
            if (this._DataMemberProperty != null)
            {
                return;
            }
            PropertyDescriptorCollection props;
            // A typed list can describe its item schema even while empty. In that case o is the
            // list itself and is used only in the error message.
            if (this._List is ITypedList)
            {
                o = this._List;
                props = ((ITypedList)this._List).GetItemProperties(null);
            }
            else if (this._List.Count > 0)
            {
                o = this._List[0];
                props = TypeDescriptor.GetProperties(o);
            }
            else
            {
                return;
            }
            if (props != null)
            {
                // Find with ignoreCase true, so "name" matches a property called "Name".
                this._DataMemberProperty = props.Find(this._DataMemberName, true);
            }
            if (this._DataMemberProperty == null)
            {
                // The error names the member and the type inspected: the list's type for typed
                // lists, the first item's type otherwise.
                throw new ArgumentException(Res.GetString("Err_DataMemberNotFound", this._DataMemberName, o.GetType().FullName));
            }
        }

        public string this[int index]
        {
            get
            {
                string item;
                try
                {
                    // For a list that was empty at construction, the property gets resolved here
                    // once items exist.
                    this.EnsureDataMemberInitialized();
                    object value = this._List[index];
                    if (this._DataMemberProperty != null)
                    {
                        value = this._DataMemberProperty.GetValue(value);
                    }
                    // Null field values become empty strings. So do out-of-range indexes and
                    // lookup failures, through the catch below.
                    if (value == null)
                    {
                        item = "";
                    }
                    else
                    {
                        item = value.ToString();
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.ToString());
                    item = "";
                }
                return item;
            }
        }

        /// <summary>
        /// Strings come only from the bound list, so these IStringSource members leave it
        /// unchanged.
        /// </summary>
        void IStringSource.AddString(string s)
        {
        }

        void IStringSource.Load()
        {
        }

        void IStringSource.RemoveString(string s)
        {
        }

        void IStringSource.Save()
        {
        }
    }
}
