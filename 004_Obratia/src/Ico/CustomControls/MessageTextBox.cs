/*
 * A text box that carries a Message string for its style to show, plus a read-only HasText flag
 * that is recomputed on every text change, so a template can switch between the message and the
 * typed text by triggering on HasText.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico.CustomControls
{
    /// <summary>
    /// A TextBox that provides a nicer notification if there is no
    /// text in it. It exposes a message and whether any text
    /// has been entered.
    /// </summary>
	public class MessageTextBox : TextBox
	{
		/// <summary>
		/// Overriding the default style key makes WPF look up a theme style keyed to MessageTextBox
		/// instead of the TextBox one.
		/// </summary>
		static MessageTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageTextBox),
				new FrameworkPropertyMetadata(typeof(MessageTextBox)));
		}

		public static readonly DependencyProperty MessageProperty =
			DependencyProperty.Register("Message", typeof(string), typeof(MessageTextBox));

		/// <summary>
		/// HasText is registered read-only and starts false; only code that holds this private key
		/// can set it.
		/// </summary>
		private static readonly DependencyPropertyKey HasTextPropertyKey = 
			DependencyProperty.RegisterReadOnly("HasText", 
				typeof(bool), typeof(MessageTextBox), 
				new PropertyMetadata(false));

		public static readonly DependencyProperty HasTextProperty =
			HasTextPropertyKey.DependencyProperty;


		public string Message
		{
			get { return GetValue(MessageProperty) as string; }
			set { SetValue(MessageProperty, value); }
		}

		public bool HasText
		{
			get { return (bool)GetValue(HasTextProperty); }
			private set { SetValue(HasTextPropertyKey, value); }
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			HasText = (Text.Length > 0);
			base.OnTextChanged(e);
		}

		private static void OnTextPropertyChanged(DependencyObject obj,
			DependencyPropertyChangedEventArgs args)
		{
			MessageTextBox mtb = obj as MessageTextBox;
			if (mtb != null)
			{
				mtb.HasText = mtb.Text.Length > 0;
			}
		}
	}
}
