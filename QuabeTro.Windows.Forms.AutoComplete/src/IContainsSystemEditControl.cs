/*
 * Lets a component expose the window handle of its system edit control.
 */
using System;
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IContainsSystemEditControl
    {
        IntPtr Handle { get; }
    }
}
