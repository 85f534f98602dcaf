/*
 * Service contract for a form-level manager that reports design mode and initialization state,
 * runs named commands, and finds component managers by component or string source type.
 */
using System;
using System.ComponentModel.Design;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public interface IFormManagerService
    {
        bool DesignMode { get; }
        bool SuppressModalUI { get; set; }
        object Execute(string command, object @params);
        IComponentManager LookupComponentManager(object component);
        IComponentManager[] GetComponentManagersWithStringSourceType(Type stringSourceType);
        bool EndInitCalled { get; }
    }
}
