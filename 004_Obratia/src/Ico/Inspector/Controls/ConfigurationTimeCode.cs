/*
 * Shows a time option, held as a seconds string, as a timecode on a button, and edits it through a
 * TimeCodePopup. Initialize reads the frameRate and dropFrame control parameters, builds the popup
 * with them and shows the current value; a configuration change repeats this. A click loads the
 * popup with the option's seconds. When the popup closes, its value is converted back to seconds
 * and written to the option if it moved. Value events redraw the button text, and state events
 * follow the option's Enabled flag.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Soa.Application.Pipeline.Controls;
using Obratia.Soa.Media;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Inspector control for a time option held in seconds: it shows the time as a timecode and,
    /// when clicked, opens a TimeCodePopup to type a new one, which is written back in seconds.
    /// The control parameters frameRate and dropFrame set the timecode base (29.97 non-drop when
    /// absent).
    /// </summary>
    public class ConfigurationTimeCode : Button, ControlInterface
    {
        enum Parameters
        {
            frameRate,
            dropFrame
        }

        private Option option;
        private OptionControl optionControl;
        private double frameRate = 29.97;
        private bool dropFrame;
        private TimeCodePopup popup;

        public ConfigurationTimeCode()
        {
            Height = LookAndFeel.optionTextBoxHeight;
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Click += ConfigurationTimeCode_Click;
        }

        private void Initialize()
        {
            string parameter;
            if ((parameter = optionControl.GetParameter(Parameters.frameRate.ToString())) != null)
            {
                // Parsed with the invariant culture, so the parameter uses a decimal point, as in
                // "29.97"; a missing parameter keeps the current rate.
                frameRate = double.Parse(parameter, CultureInfo.InvariantCulture);
            }
            if ((parameter = optionControl.GetParameter(Parameters.dropFrame.ToString())) != null)
            {
                dropFrame = bool.Parse(parameter);
            }

            // A new popup is built on each Initialize, so a changed frame rate or drop-frame
            // setting takes effect.
            popup = new TimeCodePopup(frameRate, dropFrame);
            popup.PlacementTarget = this;
            popup.Placement = PlacementMode.Bottom;
            // With StaysOpen false, a click elsewhere closes the popup, and its Closed event is
            // where the value is saved.
            popup.StaysOpen = false;
            popup.Closed += popup_Closed;

            IsEnabled = option.Enabled;
            UpdateControlValue();
        }

        private TimeCode ToTimeCode(double seconds)
        {
            TimeCode timeCode = new TimeCode(frameRate, dropFrame);
            timeCode.AddSeconds(seconds);
            return timeCode;
        }

        private double OptionSeconds()
        {
            double seconds;
            // A value that is null, empty or not a number leaves seconds at zero, so it is treated
            // as zero seconds.
            double.TryParse(string.Concat(option.Value.Value), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
            return seconds;
        }

        private void ConfigurationTimeCode_Click(object sender, RoutedEventArgs e)
        {
            popup.Value = ToTimeCode(OptionSeconds());
            popup.IsOpen = true;
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            double seconds = popup.Value.ToTimeSpan().TotalSeconds;
            // Only a difference above 0.0005 seconds is written: if the popup returns 10.0003
            // while the option holds 10.0, nothing changes.
            if (Math.Abs(seconds - OptionSeconds()) > 0.0005)
            {
                option.SetValue(seconds.ToString(CultureInfo.InvariantCulture), true);
            }
        }

        private void option_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateControlValue();
        }

        private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
        {
            IsEnabled = option.Enabled;
        }

        private void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
        {
            Initialize();
        }

        public void UpdateControlValue()
        {
            Content = ToTimeCode(OptionSeconds()).ToString();
        }

        #region ControlInterface Members

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;

            Initialize();

            option.OptionOptionValueChanged += option_OptionOptionValueChanged;
            option.OptionStateChanged += option_OptionStateChanged;
            option.OptionConfigurationChanged += option_OptionConfigurationChanged;
        }

        public void DetachOption()
        {
            option.OptionOptionValueChanged -= option_OptionOptionValueChanged;
            option.OptionStateChanged -= option_OptionStateChanged;
            option.OptionConfigurationChanged -= option_OptionConfigurationChanged;
        }

        #endregion
    }
}
