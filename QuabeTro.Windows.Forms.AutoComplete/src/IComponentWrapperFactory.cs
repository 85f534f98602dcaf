/*
 * Decides whether a component can be wrapped, and wraps it, taking design mode into account.
 */
using System.ComponentModel;

namespace QuabeTro.Windows.Forms.AutoComplete
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IComponentWrapperFactory
    {
        bool CanWrapComponent(IComponent component, bool designMode);
        IComponentWrapper WrapComponent(IComponent component, bool designMode);
    }
}
