/*
 * Bit flags that combine with bitwise OR to choose autocomplete behaviours.
 */
using System;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [Flags()]
    public enum AutoCompleteOptions
    {
        AutoSuggest = 0x1,
        /// <summary>
        /// Alias with AutoSuggest's bit, so both names compare equal.
        /// </summary>
        Suggest = AutoSuggest,
        AutoAppend = 0x2,
        FilterPrefixes = 0x8,
        RightToLeftReading = 0x40,
        UpDownKeyDropsList = 0x20,
        UseTabKey = 0x10,
        ListAlwaysVisible = 0x20000000,
        Enabled = 0x40000000
    }
}
