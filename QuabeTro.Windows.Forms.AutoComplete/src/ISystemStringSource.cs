/*
 * Internal contract for a string source that exposes an IACList from the interop namespace.
 */
using QuabeTro.Windows.Forms.AutoComplete.Interop;
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    interface ISystemStringSource
    {
        IACList List { get; }
    }
}
