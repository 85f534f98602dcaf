/*
 * Gives autocomplete an editable ComboBox by handing the base wrapper the handle of the combo's
 * edit window. The nested factory decides which components get such a wrapper, and WrapComponent
 * repeats the CanWrapComponent test so both methods apply the same rule.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    public class ComboBoxWrapper : ControlWrapper
    {
        public ComboBoxWrapper(ComboBox comboBox) : base(comboBox)
        {
        }

        /// <summary>
        /// The lookup starts from the combo's own window handle, so it only works once that handle
        /// exists.
        /// </summary>
        protected override IntPtr GetEditControlHandleImpl()
        {
            return Win32.GetEditCtlHwnd(Control.Handle);
        }

        public class ComboBoxWrapperFactory : IComponentWrapperFactory
        {

            public ComboBoxWrapperFactory()
            {
            }

            public bool CanWrapComponent(IComponent component, bool designMode)
            {
                // DropDownList combos have no typing area, so they are refused. A null component
                // fails the type test as well.
                if (!(component is null) && component is ComboBox && ((ComboBox)component).DropDownStyle != ComboBoxStyle.DropDownList)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public IComponentWrapper WrapComponent(IComponent component, bool designMode)
            {
                // Returns null rather than throwing for a refused component, so callers must check
                // the result.
                if (CanWrapComponent(component, designMode))
                {
                    return new ComboBoxWrapper((ComboBox)component);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
