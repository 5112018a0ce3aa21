/*
 * Declares two event handler signatures that share the same sender and ConfigurationEventArgs
 * parameters.
 */
namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public delegate void OptionChanged(object sender, ConfigurationEventArgs e);

    public delegate void ConfigurationChanged(object sender, ConfigurationEventArgs e);
}
