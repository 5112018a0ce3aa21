// Stands in for the node's licence list (the keys the GUI's LicenseUpdater pushes through
// ControlInterfaceManager): as a licence check stand-in it refuses every key, so its list stays empty.
using Obratia.Outrun;

namespace ClusterServer
{
    static partial class Program
    {
        static partial void AddLicenseCommands()
        {
            Commands.Add("admin.add.license", (s, a) => Error("the licence " + a.getString("activation-key", "") + " was refused"));
            Commands.Add("admin.clear.licenses", (s, a) => { Items("licenses").Clear(); return new Properties(); });
            Commands.Add("admin.list.licenses", List("licenses", "activation-keys"));
        }
    }
}
