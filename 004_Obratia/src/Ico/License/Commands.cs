/*
 * Declares three routed UI command types and exposes one shared instance of each through static
 * properties, which the license dialog binds to its handlers. Because every access returns the
 * same object, bindings and buttons that match on these commands all refer to one instance per
 * type.
 */
using System.Windows.Input;

namespace Obratia.Ico.License
{
    public class OkCommand : RoutedUICommand
    {
    }
    public class CancelCommand : RoutedUICommand
    {
    }
    public class PurchaseCommand : RoutedUICommand
    {
    }

    public static class Commands
    {
        public static PurchaseCommand PurchaseCommand
        {
            get
            {
                return purchaseCommand;
            }
        }
        public static CancelCommand CancelCommand
        {
            get
            {
                return cancelCommand;
            }
        }
        public static OkCommand OkCommand
        {
            get
            {
                return okCommand;
            }
        }

        private static PurchaseCommand purchaseCommand = new PurchaseCommand();
        private static CancelCommand cancelCommand = new CancelCommand();
        private static OkCommand okCommand = new OkCommand();
    }
}
