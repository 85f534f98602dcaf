/*
 * Contract for an object that manages autocomplete on one component, holding its enabled state,
 * options, string source and namespace, with initialization and disposal.
 */
using System;
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IComponentManager : IDisposable, ISupportInitialize
    {
        IComponent Component { get; }
        bool Enabled { get; set; }
        AutoCompleteOptions Options { get; set; }
        object StringSource { get; set; }
        string Namespace { get; set; }
        void ReleaseAutoComplete();
        void UpdateStringSource();
    }
}
