/*
 * A window that shows the cluster browser; closing it only hides it so the same instance can be
 * shown again. When ClusterControl first loads, the window finds the DataTemplate registered for
 * ClusterBrowserViewModel in the application resources. It then finds that template's
 * OperationCombo and ClusterList inside the control's ContentPresenter and wires them: a combo
 * choice runs the selected operation, and a list selection runs the select-cluster command. The
 * delete command also gets a binding on the window. DataContext must already be a
 * ClusterBrowserViewModel when the control loads.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obratia.Ico.EnvironmentMonitor;
using Obratia.Outrun.Utilities.WpfUtilities;

namespace Obratia.Ico.ClusterAdministration
{
    /// <summary>
    /// Interaction logic for ClusterWindow.xaml
    /// </summary>
    public partial class ClusterWindow : Window
    {
        public ClusterWindow()
        {
            InitializeComponent();
            ClusterControl.Loaded += OnClusterControlLoaded;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            // Cancelling the close keeps the window and its wiring alive, and hiding it stands in
            // for closing.
            e.Cancel = true;
        }

        ComboBox operationComboBox = null;
        void OnClusterControlLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the wiring is done once, even if Loaded is raised again.
            ClusterControl.Loaded -= OnClusterControlLoaded;
            DataTemplateKey key = new DataTemplateKey(typeof(ClusterBrowserViewModel));
            DataTemplate dataTemplate = Application.Current.Resources[key] as DataTemplate;

            ContentPresenter presenter = ClusterControl.FindVisualChild<ContentPresenter>();
            // Named elements in a template are looked up against the presenter that applied it, so
            // this needs the registered template and its OperationCombo.
            operationComboBox = dataTemplate.FindName("OperationCombo", presenter) as ComboBox;
            operationComboBox.SelectionChanged += new SelectionChangedEventHandler(operationComboBox_SelectionChanged);

            // The cluster list's selection decides the operations offered; delete is a button of
            // the same template and needs its binding here.
            ClusterBrowserViewModel viewModel = this.DataContext as ClusterBrowserViewModel;
            ListBox clusterList = dataTemplate.FindName("ClusterList", presenter) as ListBox;
            // The lambda keeps the view model read at load time, so a later change of DataContext
            // is not followed here.
            clusterList.SelectionChanged += (s, args) => viewModel.SelectClusterCommandModel.Execute(clusterList.SelectedItem);
            CommandModelBase delete = viewModel.DeleteWorkgroupCommandModel;
            // The binding sits on the window so the delete command, raised from inside the
            // template, finds its handlers as it routes up.
            this.CommandBindings.Add(new CommandBinding(delete.Command, delete.OnExecute, delete.OnQueryEnabled));
        }

        void operationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            ClusterBrowserViewModel viewModel = this.DataContext as ClusterBrowserViewModel;
            if (comboBox != null && viewModel != null)
            {
                ComboBoxItem comboBoxItem = comboBox.SelectedItem as ComboBoxItem;
                // Items without a Tag are ignored, so picking them runs no operation.
                if ((comboBoxItem != null) && (comboBoxItem.Tag != null))
                {
                    ClusterBrowserViewModel.ClusterComboBoxValues value = (ClusterBrowserViewModel.ClusterComboBoxValues)comboBoxItem.Tag;
                    viewModel.DoSelectedOperation(this, value);
                }
            }
        }
    }
}
