/*
 * Lets autocomplete attach to a plain TextBox; the wrapper adds nothing to its base class, and the
 * nested factory accepts any TextBox regardless of design mode and returns null for anything else.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    public class TextBoxWrapper : ControlWrapper
    {
        public TextBoxWrapper(TextBox textBox) : base(textBox)
        {
        }

        public class TextBoxWrapperFactory : IComponentWrapperFactory
        {

            public TextBoxWrapperFactory()
            {
            }

            public bool CanWrapComponent(IComponent component, bool designMode)
            {
                // ReadOnly and Multiline text boxes are accepted too.
                return component is TextBox;
            }

            public IComponentWrapper WrapComponent(IComponent component, bool designMode)
            {
                if (CanWrapComponent(component, designMode))
                {
                    return new TextBoxWrapper((TextBox)component);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
