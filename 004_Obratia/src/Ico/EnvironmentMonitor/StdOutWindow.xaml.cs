using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace Obratia.Ico.EnvironmentMonitor
{
	/// <summary>
	/// Shows what the program writes to the console (started with -stdout): Console.Out and
	/// Console.Error are sent here while the window lives.
	/// </summary>
	public partial class StdOutWindow : Window
	{
		public StdOutWindow()
		{
			InitializeComponent();
			TextWriter writer = new WindowWriter(this);
			Console.SetOut(writer);
			Console.SetError(writer);
		}

		void Append(string text)
		{
			OutputText.AppendText(text);
			OutputText.ScrollToEnd();
		}

		/// <summary>
		/// Hands each write to the window's dispatcher, so any thread may write.
		/// </summary>
		class WindowWriter : TextWriter
		{
			readonly StdOutWindow window;

			public WindowWriter(StdOutWindow window)
			{
				this.window = window;
			}

			public override Encoding Encoding
			{
				get { return Encoding.UTF8; }
			}

			public override void Write(char value)
			{
				Write(value.ToString());
			}

			public override void Write(string value)
			{
				window.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => window.Append(value)));
			}
		}
	}
}
