using System.Windows;

namespace Obratia.Ico.Editor
{
    /// <summary>
    /// Asked before a submission when the cluster lacks licences: shows which are needed and
    /// returns true from ShowDialog only when the user chooses demo mode.
    /// </summary>
    public partial class DemoModeQuestionWindow : Window
    {
        public DemoModeQuestionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The readable list of the licences needed.
        /// </summary>
        public string LicData
        {
            get { return licDataTextBox.Text; }
            set { licDataTextBox.Text = value; }
        }

        private void demoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
