/*
 * Exposes a read-only text value for a control.
 */
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IControlText
    {
        string Text { get; }
    }
}
