/*
 * Adapts a component for autocomplete by exposing its edit control's handle and text, and raising
 * events on disposal, validation and edit-handle creation.
 */
using System;
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IComponentWrapper
    {
        event EventHandler ComponentDisposed;
        event EventHandler ComponentValidated;
        event EventHandler EditControlHandleCreated;

        [EditorBrowsable(EditorBrowsableState.Never)]
        void Initialize(IComponentManager manager);
        IComponent Component { get; }
        IntPtr GetEditControlHandle();
        string GetEditControlText();
    }
}
