/*
 * Hosts a window whose data context is a PreviewWindowViewModel built in the constructor around
 * the given SubmissionDataModel; its button handlers pass open, show-on-disk and close requests to
 * the view model or the window. On closing, if the submission has running children, it sends a
 * synchronous job-cancel command for that parent ID under a temporarily raised node timeout. It
 * then detaches the submission and the data context.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Interop;

using Obratia.Ico.DataModel;

namespace Obratia.Ico.Preview
{
	/// <summary>
	/// Interaction logic for PreviewWindow.xaml
	/// </summary>
	public partial class PreviewWindow : System.Windows.Window
	{
		const int WM_EXITSIZEMOVE = 0x232;  // marks end of resize/move

		private PreviewWindowViewModel viewModel;
		public string Filename
		{
			get { return viewModel.Filename; }
			set { viewModel.Filename = value; }
		}

		public string Filepath
		{
			get { return viewModel.Filepath; }
			set { viewModel.Filepath = value; }
		}

		public PreviewWindowViewModel ViewModel
		{
			get { return viewModel; }
		}

		public PreviewWindow( SubmissionDataModel sdm ) : base()
		{
			InitializeComponent();

			viewModel = new PreviewWindowViewModel(this);
			viewModel.Sdm = sdm;

			// The setting is copied only when it is true; otherwise the view model keeps its own
			// default for CloseWindowOnFinsh.
			if (Properties.Settings.Default.ClosePreviewWindowOnFinish)
			{
				viewModel.CloseWindowOnFinsh = Properties.Settings.Default.ClosePreviewWindowOnFinish;
			}

			DataContext = viewModel;
		}

		private void open_onclick( object sender, RoutedEventArgs e )
		{
			viewModel.OpenFile();
		}

		private void close_onclick( object sender, RoutedEventArgs e )
		{
			this.Close();
		}

		private void showFile_onclick(object sender, RoutedEventArgs e)
		{
			ViewModel.ShowFileOnDisk();
		}

		private void WindowClosing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// shut down child jobs if they exist.
			if (ViewModel.Sdm.HasRunningChildren == true)
			{
				// adjust timeout as a precaution.
				long originalTimeOut = 0;
				// Saves any existing timeout so it can be restored after the cancel; 15000 is only
				// the fallback passed to getInt.
				if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout") == true)
				{
					originalTimeOut = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
				}

				// 600000 matches the wait passed to SendCommandSync below.
				ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600000);

				Obratia.Outrun.Properties cancelParms = new Obratia.Outrun.Properties();
				cancelParms.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
				cancelParms.set("parent-id", ViewModel.Sdm.ID );
				ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", cancelParms, 600000);

				// A saved value of 0 is handled like no value, so the key is removed rather than
				// set back.
				if (originalTimeOut != 0)
				{
					ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeOut);
				}
				else
				{
					ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
				}
			}

			// Clearing these drops the window's references to the submission once it closes.
			ViewModel.Sdm = null;
			DataContext = null;
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
		}
	} // end class PreviewWindow
} // end namespace
