using System.Windows;

namespace Obratia.Ico.License
{
    /// <summary>
    /// The licence panel's template; joins the view model's command bindings to the panel so the
    /// buttons' commands reach their handlers. App.xaml merges it by Source, which builds it.
    /// </summary>
    public partial class LicensePanelView : ResourceDictionary
    {
        private void OnPanelLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement panel = (FrameworkElement)sender;
            ViewModelBase viewModel = panel.DataContext as ViewModelBase;

            if (viewModel != null && panel.CommandBindings.Count == 0)
            {
                panel.CommandBindings.AddRange(viewModel.CommandBindings);
            }
        }
    }
}
