// Stands in for the node's licence list (the keys the GUI's LicenseUpdater pushes through
// ControlInterfaceManager): the node keeps the keys it is given and lists them; it checks none.
using Obratia.Outrun;

namespace ClusterServer
{
    static partial class Program
    {
        static partial void AddLicenseCommands()
        {
            Commands.Add("admin.add.license", Add("licenses", "activation-key"));
            Commands.Add("admin.clear.licenses", (s, a) => { Items("licenses").Clear(); return new Properties(); });
            Commands.Add("admin.list.licenses", List("licenses", "activation-keys"));
        }
    }
}
