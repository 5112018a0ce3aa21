using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obratia.Outrun.Ico;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector.Controls
{
	/// <summary>
	/// A specific text box control that shows the string value of an option.
	/// </summary>
	public class ConfigurationMaskDefaultTextBox : MaskedTextBox, ControlInterface
	{
		Option option;
		OptionControl optionControl;
		enum Parameters { stringFormat, stringFormatType, isEditable}

		enum StringFormatTypes { DateTime }

		StringFormatTypes stringFormatType;
		string stringFormat;
		bool isEditable = true;
		private bool defaultSetting = true;

		/// <summary>
		/// Text shown in place of the value when the option equals its default. Only AttachOption
		/// shows it, because defaultSetting is true only until the end of AttachOption.
		/// </summary>
		private string defaultString = "default";

		/// <summary>
		/// Creates new instance.
		/// </summary>
		public ConfigurationMaskDefaultTextBox()
		{
			Height = LookAndFeel.optionTextBoxHeight;
		}

		/// <summary>
		/// Reads the control parameters. A parameter that is absent keeps its earlier value.
		/// Enum.Parse and bool.Parse throw on text they cannot read. This runs again whenever the
		/// option configuration changes.
		/// </summary>
		private void Initialize()
		{
			string parameter;

			if ((parameter = optionControl.GetParameter(Parameters.stringFormat.ToString())) != null)
			{
				stringFormat = parameter;
			}

			if ((parameter = optionControl.GetParameter(Parameters.stringFormatType.ToString())) != null)
			{
				stringFormatType = (StringFormatTypes)Enum.Parse(typeof(StringFormatTypes), parameter);
				if (stringFormatType == StringFormatTypes.DateTime)
				{
					// Eight digit slots for hours, minutes, seconds and hundredths, as in
					// 01:02:03.45.
					Mask = "##:##:##.##";
				}
			}

			if ((parameter = optionControl.GetParameter(Parameters.isEditable.ToString())) != null)
			{
				isEditable = bool.Parse(parameter);
			}

			UpdateState();
		}

		private void UpdateState()
		{
			IsEnabled = option.Enabled;

			if (optionControl.HeightInChars > 0)
			{
				Height = LookAndFeel.GetHeightInPoints(optionControl.HeightInChars);
			}

			if (!isEditable)
			{
				IsReadOnly = true;
				Background = Brushes.Transparent;
				BorderThickness = new Thickness(0);
				this.TextWrapping = TextWrapping.Wrap;
			}
		}

		/// <summary>
		/// Called when the option is associated with this control.
		/// </summary>
		/// <param name="option">The option being associated with this control.</param>
		/// <param name="optionControl">The option control configuration of this option.</param>
		public void AttachOption(Option option, OptionControl optionControl)
		{
			this.option = option;
			this.optionControl = optionControl;


			// Finally, we associate the Text with our data model.
			Binding bindingModel = new Binding();
			// OneWayToSource into DummyString lets the validation rule run on every keystroke
			// without the binding ever writing back into Text.
			bindingModel.Mode = BindingMode.OneWayToSource;
			bindingModel.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			bindingModel.ValidationRules.Add(new ValidateOptionRule { Option = option });
			bindingModel.Source = this;
			bindingModel.Path = new PropertyPath("DummyString");

			SetBinding(TextProperty, bindingModel);

			// Runs after the binding exists and before TextChanged is hooked, so a mask change
			// here does not push a value into the option.
			Initialize();

			TextChanged += ConfigurationTextBox_TextChanged;

			option.OptionOptionValueChanged += option_OptionOptionValueChanged;
			option.OptionStateChanged += option_OptionStateChanged;
			option.OptionConfigurationChanged += option_OptionConfigurationChanged;


			// TextChanged is already hooked here, but defaultSetting is still true, so neither
			// assignment is written back to the option.
			if (option.Value.StringValue == option.DefaultValue.StringValue)
			{
				this.Text = this.defaultString;
			}
			else
			{
				this.UpdateControlValue();
			}

			// From here on, edits reach the option, and UpdateControlValue no longer shows the
			// default text.
			defaultSetting = false;
		}

		/// <summary>
		/// We use this field for the WPF Binding system to trick the Binding system to retrigger the validation rule.
		/// </summary>
		public string DummyString { get; set; }

		void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
		{
			Initialize();
		}

		void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
		{
			UpdateState();
		}

		void ConfigurationTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Skips the Text assignments made during AttachOption.
			if (defaultSetting)
			{
				return;
			}
			string text = this.Text;

			if (stringFormat != null)
			{
				try
				{
					if (stringFormatType == StringFormatTypes.DateTime)
					{
						// this would be to prevent exceptions because the DateTimen can't convert that format.
						TimeSpan dateTimeSpan = TimeSpan.Parse(text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."));
						// Stores the value as seconds. For example, "00:01:30.50" parses to 90500
						// ms, which becomes "90.5". ToString uses the invariant culture, so the
						// separator is always a dot.
						text = (((double)dateTimeSpan.TotalMilliseconds) / 1000.0).ToString(CultureInfo.InvariantCulture);
					}
				}
				catch
				{
					// we where not able to convert it into a date time, most likely because the user has not entered a complete constellation.
					this.UpdateControlValue(); // we set the text back to what it was.

					return;
				}
			}

			// Compares with the current value so an unchanged text does not set the option again.
			// Setting it would raise the value-changed event and rewrite Text.
			if (text != string.Concat(option.Value.Value))
			{
				option.SetValue(text, true);
			}
		}

		void option_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
		{
			UpdateControlValue();
		}

		/// <summary>
		/// This method will set the control value when the Option value changes.
		/// </summary>
		public void UpdateControlValue()
		{
			string text = string.Concat(option.Value.Value);

			if (stringFormat != null)
			{
				try
				{
					if (stringFormatType == StringFormatTypes.DateTime)
					{
						// this would be to prevent exceptions because the DateTimen can't convert that format.
						double milliseconds = double.Parse(text.Replace(".",CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
						// The stored value is seconds. For example, "90.5" times 1000 gives 90500
						// ms. The cast to int drops any fraction below a millisecond.
						TimeSpan dateTimeSpan = new TimeSpan(0, 0, 0, 0, (int)(milliseconds*1000));
						// A DateTime built from the span's ticks lets stringFormat use time format
						// specifiers such as HH:mm:ss.ff.
						DateTime dateTime = new DateTime(dateTimeSpan.Ticks);
						text = string.Format(stringFormat, dateTime);
	                    text = text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
					}
				}
				catch
				{

				}
			}

			// True only while attaching.
			if (this.option.Value.StringValue == this.option.DefaultValue.StringValue && defaultSetting)
			{
				this.Text = this.defaultString;
				return;
			}

			// Assigns only on a real difference, so TextChanged does not fire again with the same
			// text.
			if (this.Text != text)
			{
				this.Text = text;
			}
		}

		/// <summary>
		/// Called just before this control is detached from its option.
		/// </summary>
		public void DetachOption()
		{
			// Removes exactly the handlers added in AttachOption.
			this.TextChanged -= ConfigurationTextBox_TextChanged;			

			option.OptionOptionValueChanged -= option_OptionOptionValueChanged;
			option.OptionStateChanged -= option_OptionStateChanged;
			option.OptionConfigurationChanged -= option_OptionConfigurationChanged;			
		}
	}
}
