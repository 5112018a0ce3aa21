/*
 * An error dialog that shows a message, a button label, a details header and body, and a progress
 * indicator whose visibility can be switched. All of these are WPF dependency properties. The
 * window is its own DataContext, so bindings without an explicit source resolve against these
 * properties. Pressing the button closes the window.
 */
using System.Windows;

namespace Obratia.Ico
{
    public partial class ErrorWindow : Window
    {
        /// <summary>
        /// Each registration supplies a default through UIPropertyMetadata. The texts start empty,
        /// the button reads OK and the header reads Details until a caller assigns other values.
        /// </summary>
        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register("ErrorText", typeof(string), typeof(ErrorWindow),
            new UIPropertyMetadata(""));

        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register("ButtonText", typeof(string), typeof(ErrorWindow),
            new UIPropertyMetadata("OK"));

        public static readonly DependencyProperty DetailsHeaderProperty =
            DependencyProperty.Register("DetailsHeader", typeof(string), typeof(ErrorWindow),
            new UIPropertyMetadata("Details"));

        public static readonly DependencyProperty ErrorDetailsProperty =
            DependencyProperty.Register("ErrorDetails", typeof(string), typeof(ErrorWindow),
            new UIPropertyMetadata(""));

        /// <summary>
        /// Collapsed by default, so the progress element takes no layout space unless a caller sets
        /// it to Visible.
        /// </summary>
        public static readonly DependencyProperty ProgressVisibilityProperty =
            DependencyProperty.Register("ProgressVisibility", typeof(Visibility), typeof(ErrorWindow),
            new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The CLR wrappers only forward to GetValue and SetValue. Bindings and styles use the
        /// registered property directly, so extra logic placed here would not run for them.
        /// </summary>
        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public string DetailsHeader
        {
            get { return (string)GetValue(DetailsHeaderProperty); }
            set { SetValue(DetailsHeaderProperty, value); }
        }

        public string ErrorDetails
        {
            get { return (string)GetValue(ErrorDetailsProperty); }
            set { SetValue(ErrorDetailsProperty, value); }
        }

        public Visibility ProgressVisibility
        {
            get { return (Visibility)GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }

        public ErrorWindow()
        {
            InitializeComponent();
            // Owning the dialog to the main window's instance keeps it above that window, and WPF
            // closes it when the owner closes.
            Owner = MainApplicationWindow.Instance;
            DataContext = this;
        }

        /// <summary>
        /// The window closes without setting a DialogResult.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
