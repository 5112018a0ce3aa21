using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector
{
    /// <summary>
    /// An inspector control bound to one option: LayoutManager attaches the option when it builds
    /// the panel, and OptionsPanel detaches it when the panel is cleared.
    /// </summary>
    public interface ControlInterface
    {
        void AttachOption(Option option, OptionControl optionControl);
        void DetachOption();
    }
}
