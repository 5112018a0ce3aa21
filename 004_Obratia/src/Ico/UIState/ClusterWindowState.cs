using Obratia.Ico.ClusterAdministration;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    /// <summary>
    /// Restores the cluster window's size and position.
    /// </summary>
    public class ClusterWindowState : UIState<ClusterWindow>
    {
        public ClusterWindowState(ClusterWindow window) : base(window) {}

        public override void Load()
        {
            // A size of zero or less (never saved) keeps the window's own size and position.
            if (Settings.Default.ClusterWindowWidth > 0 && Settings.Default.ClusterWindowHeight > 0)
            {
                Element.Width = Settings.Default.ClusterWindowWidth;
                Element.Height = Settings.Default.ClusterWindowHeight;
                Element.Left = Settings.Default.ClusterWindowLeft;
                Element.Top = Settings.Default.ClusterWindowTop;
                Element.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            }
        }

        public override void Save()
        {
            // A window never shown has no size to keep.
            if (Element.ActualWidth > 0)
            {
                Settings.Default.ClusterWindowWidth = Element.ActualWidth;
                Settings.Default.ClusterWindowHeight = Element.ActualHeight;
                Settings.Default.ClusterWindowLeft = Element.Left;
                Settings.Default.ClusterWindowTop = Element.Top;
            }
        }
    }
}
