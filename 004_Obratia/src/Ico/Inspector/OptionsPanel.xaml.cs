/*
 * Rebuilds the option controls in ContentCanvas whenever the panel's DataContext changes to a
 * Configuration, and clears them otherwise. On unload it detaches every control from its option
 * and unsubscribes its handlers. On the next load it re-subscribes and rebuilds, because changes
 * made while it was unloaded were not observed.
 */
using System.Windows;
using System.Windows.Controls;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector
{
    /// <summary>
    /// Interaction logic for OptionsPanel.xaml
    /// </summary>
    public partial class OptionsPanel : UserControl
    {
		private Configuration currentConfiguration;

		/// <summary>
		/// Set while the panel is unloaded, so that it is rebuilt when it is loaded again.
		/// </summary>
		private bool detachedOnUnload;

		public Configuration CurrentConfiguration { get { return currentConfiguration; } }

        public OptionsPanel()
        {
			InitializeComponent();
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(OptionPanel_DataContextChanged);
			this.Unloaded += OptionsPanel_Unloaded;
			this.Loaded += OptionsPanel_Loaded;
        }

		void OptionsPanel_Loaded(object sender, RoutedEventArgs e)
		{
			// Removing each handler before adding it keeps exactly one subscription, whether or
			// not Unloaded already removed it.
			this.Unloaded -= OptionsPanel_Unloaded;
			this.Unloaded += OptionsPanel_Unloaded;
			this.DataContextChanged -= OptionPanel_DataContextChanged;
			this.DataContextChanged += OptionPanel_DataContextChanged;
			// The handler reads DataContext directly and ignores its arguments, so empty event
			// args are enough to force a rebuild.
			if (detachedOnUnload)
			{
				detachedOnUnload = false;
				OptionPanel_DataContextChanged(this, new DependencyPropertyChangedEventArgs());
			}
		}

		void OptionsPanel_Unloaded(object sender, RoutedEventArgs e)
		{
			DetatchOptions();
			detachedOnUnload = true;
			this.Unloaded -= OptionsPanel_Unloaded;
			this.DataContextChanged -= OptionPanel_DataContextChanged;
		}

		private void DetatchOptions()
		{
			DetatchOptions(ContentCanvas);
		}

		/// <summary>
		/// Walks nested Panels recursively and detaches every ControlInterface it finds.
		/// </summary>
		private void DetatchOptions(Panel panel)
		{
			foreach (UIElement uie in panel.Children)
			{
				if (uie is ControlInterface)
					(uie as ControlInterface).DetachOption();
				if (uie is Panel)
					DetatchOptions(uie as Panel);
			}
		}

		private void OptionPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Old controls are detached before the canvas is cleared, so they stop being tied to
			// the previous options.
			DetatchOptions();

			// Anything other than a Configuration just leaves the canvas empty, and
			// currentConfiguration keeps its previous value.
			if (DataContext != null && DataContext is Configuration)
			{
				currentConfiguration = DataContext as Configuration;

				LayoutManager.Instance.ResetOptionsPanel(ContentCanvas);
				LayoutManager.Instance.SetActiveConfiguration(currentConfiguration, ContentCanvas);
			}
			else
			{
				LayoutManager.Instance.ResetOptionsPanel(ContentCanvas);
			}
		}


    }

}
