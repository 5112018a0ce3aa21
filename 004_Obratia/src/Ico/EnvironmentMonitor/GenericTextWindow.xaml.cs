/*
 * A single reusable window that shows bound text under a given title. Closing it only hides it, so
 * the lazily created instance can be shown again.
 */
using System.Windows;
using System.Windows.Data;

namespace Obratia.Ico.EnvironmentMonitor
{
	/// <summary>
	/// Interaction logic for GenericTextWindow.xaml
	/// </summary>
	public partial class GenericTextWindow : Window
	{
		#region Singleton interface

		static GenericTextWindow instance = null;

		public static GenericTextWindow Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GenericTextWindow();
				}
				return instance;
			}
		}

		#endregion

		public GenericTextWindow()
		{
			// Required to initialize variables
			InitializeComponent();

			// The window is its own DataContext, so its XAML can bind to Text.
			this.DataContext = this;
		}

		public void ShowWindow(string title, Binding binding)
		{
			// Old bindings are cleared first, so each call shows only the new source.
			BindingOperations.ClearAllBindings(this);
			this.SetBinding(TextProperty, binding);
			this.Title = title;
			this.Show();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Hiding the window and cancelling the close keeps the instance usable for later
			// ShowWindow calls.
			this.Visibility = Visibility.Hidden;
			e.Cancel = true;
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(GenericTextWindow), new UIPropertyMetadata(""));
	}
}
