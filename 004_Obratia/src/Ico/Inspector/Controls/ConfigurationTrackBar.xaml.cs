/*
 * Binds a WPF slider to a configuration option. AttachOption reads the option's inclusive min/max
 * restrictions and layout parameters, and moves the child elements into the vertical grids when
 * the orientation is not horizontal. It then syncs enabled state and value before subscribing to
 * events. Slider moves are rounded and written into the option, while the option's value, state
 * and configuration events flow back through UpdateControlValue, UpdateState and Initialize.
 * DetachOption removes the same handlers and needs a prior AttachOption, since it dereferences the
 * option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using System.Globalization;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Interaction logic for ConfigurationTrackBar.xaml
    /// </summary>

    public partial class ConfigurationTrackBar : UserControl, ControlInterface
    {
        /// <summary>
        /// Null until AttachOption runs; every handler and UpdateControlValue dereference it.
        /// </summary>
        Option option = null;
        OptionControl optionControl;

        enum TextBoxPositions
        {
            start,
            end
        }
        /// <summary>
        /// Member names are turned into keys with ToString() and passed to GetParameter, so
        /// renaming a member changes which parameter is looked up.
        /// </summary>
        enum Parameters
        {
            startLabel,
            midLabel,
            endLabel,
            hasTextBox,
            textBoxPosition,
            tickFrequency
        };

        public ConfigurationTrackBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs from AttachOption before any handler is attached, and again whenever the option's
        /// configuration changes; state is applied before the value.
        /// </summary>
        private void Initialize()
        {
            // possibly set state of track bar based on state of control 
            UpdateState();

            // possibly set value of track bar's control based 
            // on value and any value format restrictions 
            UpdateControlValue();
        }

        private void UpdateState()
        {
            this.IsEnabled = option.Enabled;
        }

        /// <summary>
        /// Each removal builds a new delegate for the same target and method, which delegate
        /// equality matches to the one added in AttachOption.
        /// </summary>
        public void DetachOption()
        {
            textBox.DetachOption();
            slider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(trackBar_Scroll);
            option.OptionOptionValueChanged -= new OptionChanged(option_OptionOptionValueChanged);
            option.OptionStateChanged -= new OptionChanged(option_OptionStateChanged);
            option.OptionConfigurationChanged -= new OptionChanged(option_OptionConfigurationChanged);
        }

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;
            if (LookAndFeel.GetHeightInPoints(optionControl.HeightInChars) > 0)
            {
                this.Height = LookAndFeel.GetHeightInPoints(optionControl.HeightInChars);
            }

            string parameter = null;

            // A missing restriction leaves the slider's existing Minimum or Maximum in place.
            if (option.Value.GetFormatRestriction(FormatRestriction.FormatRestrictionType.rMIN_VALUE_INCL) != null)
            {
                slider.Minimum = (double)option.Value.GetFormatRestriction(FormatRestriction.FormatRestrictionType.rMIN_VALUE_INCL).RestrictionValueAsFloat;
            }

            if (option.Value.GetFormatRestriction(FormatRestriction.FormatRestrictionType.rMAX_VALUE_INCL) != null)
            {
                slider.Maximum = (double)option.Value.GetFormatRestriction(FormatRestriction.FormatRestrictionType.rMAX_VALUE_INCL).RestrictionValueAsFloat;
            }

            if ((parameter = optionControl.GetParameter(Parameters.tickFrequency.ToString())) != null)
            {
                // The parameter is written with '.' as its decimal separator and converted to the
                // current culture's separator before parsing, so "0.5" becomes "0,5" under a comma
                // culture; text that still fails to parse throws here.
                slider.TickFrequency = double.Parse(parameter.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            }
            else
            {
                // Without a parameter the range is split into ten intervals, e.g. Minimum 0 and
                // Maximum 50 give a tick every 5.
                slider.TickFrequency = (slider.Maximum - slider.Minimum) / 10;
            }

            if (optionControl.ControlOrientation == OptionControl.ControlOrientationTypes.Horizontal)
            {
                slider.Orientation = Orientation.Horizontal;
            }
            else
            {
                // Each element is removed from its current Grid before being added to the vertical
                // grid, because an element can belong to only one panel's children at a time; the
                // casts assume the current parent is a Grid.
                horizontalGrid.Visibility = Visibility.Collapsed;
                verticalGrid.Visibility = Visibility.Visible;
                (this.textBox.Parent as System.Windows.Controls.Grid).Children.Remove(this.textBox);
                verticalGrid.Children.Add(this.textBox);

                (this.slider.Parent as System.Windows.Controls.Grid).Children.Remove(this.slider);
                verticalSliderGrid.Children.Add(this.slider);
                slider.Orientation = Orientation.Vertical;

                (this.startLabel.Parent as System.Windows.Controls.Grid).Children.Remove(this.startLabel);
                verticalLabelGrid.Children.Add(this.startLabel);
                (this.midLabel.Parent as System.Windows.Controls.Grid).Children.Remove(this.midLabel);
                verticalLabelGrid.Children.Add(this.midLabel);
                (this.endLabel.Parent as System.Windows.Controls.Grid).Children.Remove(this.endLabel);
                verticalLabelGrid.Children.Add(this.endLabel);
            }

            // The text box gets its own fresh OptionControl built from the option, so the caller's
            // parameters are not passed on to it.
            OptionControl oc = new OptionControl(option);
            textBox.AttachOption(option, oc);

            // Only the presence of this parameter matters: any value makes the text box visible.
            if ((parameter = optionControl.GetParameter(Parameters.textBoxPosition.ToString())) != null)
            {
                textBox.Visibility = Visibility.Visible;
            }

            string text = null;
            // Each label is shown only when its parameter exists, and takes the parameter text as
            // its content.
            if ((text = optionControl.GetParameter(Parameters.startLabel.ToString())) != null)
            {
                startLabel.Visibility = Visibility.Visible;
                startLabel.Text = text;
            }
            if ((text = optionControl.GetParameter(Parameters.midLabel.ToString())) != null)
            {
                midLabel.Visibility = Visibility.Visible;
                midLabel.Text = text;
            }
            if ((text = optionControl.GetParameter(Parameters.endLabel.ToString())) != null)
            {
                endLabel.Visibility = Visibility.Visible;
                endLabel.Text = text;
            }

            Initialize();

            // attach event handlers after initialize so extra events aren't generated
            slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(trackBar_Scroll);
            option.OptionOptionValueChanged += new OptionChanged(option_OptionOptionValueChanged);
            option.OptionStateChanged += new OptionChanged(option_OptionStateChanged);
            option.OptionConfigurationChanged += new OptionChanged(option_OptionConfigurationChanged);

            // resize the control to account for the wrapped slider text box
            this.Measure(new Size(Double.MaxValue, Double.MaxValue));
            this.Height = this.DesiredSize.Height;
        }


        /// <summary>
        /// Assigning slider.Value here raises ValueChanged again, but the second pass finds the
        /// value already rounded, so the assignment does not change it again. Integer options round
        /// to whole numbers (3.6 becomes 4, and Math.Round's default half-to-even rule turns 2.5
        /// into 2); other options keep two decimals (2.3456 becomes 2.35).
        /// </summary>
        private void trackBar_Scroll(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // round the value of the slider based on thechanged value being an integer or a float
            if (option.Value.ValueType == OptionValue.ValueTypes.Integer)
            {
                slider.Value = Math.Round(slider.Value);
            }
            else
            {
                slider.Value = Math.Round(slider.Value, 2);
            }
            // only set the option value if it has changed
            if (!slider.Value.Equals(option.Value.Value))
            {
                option.SetValue(slider.Value, true);
            }
        }

        /// <summary>
        /// A configuration change reapplies state and value through Initialize.
        /// </summary>
        private void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
        {
            Initialize();
        }

        private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateState();
        }

        private void option_OptionOptionValueChanged(object sender, EventArgs e)
        {
            UpdateControlValue();
        }

        /// <summary>
        /// When the slider differs from the option, the option value is clamped into its
        /// restrictions and assigned to the slider. If the clamped value differs from the option's
        /// rounded value, it is written back so both agree; for example, with min 0, max 10 and
        /// option value 12, the slider becomes 10 and the option is set to 10. Once handlers are
        /// attached, assigning slider.Value also runs trackBar_Scroll. Any exception, such as a
        /// parse failure, is swallowed and leaves the slider as it was.
        /// </summary>
        public void UpdateControlValue()
        {
            try
            {
                if (!slider.Value.Equals(option.Value.Value))
                {
                    slider.Value = CoerceOptionValueToSliderValue();
                    if (OptionValueToSliderValue != slider.Value)
                    {
                        option.SetValue(slider.Value, true);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clamps the rounded option value into the inclusive min/max restrictions, checking each
        /// one only when it exists; 12 with max 10 returns 10, and -3 with min 0 returns 0.
        /// </summary>
        private double CoerceOptionValueToSliderValue()
        {
            double curValue = OptionValueToSliderValue;

            FormatRestriction minRestriction = option.Value.GetFormatRestriction(FormatRestriction.FormatRestrictionType.rMIN_VALUE_INCL);
            FormatRestriction maxRestriction = option.Value.GetFormatRestriction(FormatRestriction.FormatRestrictionType.rMAX_VALUE_INCL);

            if (minRestriction != null)
            {
                double minValue = (double)minRestriction.RestrictionValueAsFloat;
                if (curValue < minValue)
                {
                    curValue = minValue;
                }
            }

            if (maxRestriction != null)
            {
                double maxValue = (double)maxRestriction.RestrictionValueAsFloat;
                if (curValue > maxValue)
                {
                    curValue = maxValue;
                }
            }

            return curValue;
        }

        /// <summary>
        /// Converts the option value by concatenating it to text and parsing it with float.Parse
        /// under the current culture, then rounds it the same way trackBar_Scroll does; for
        /// example, "7.6" on an integer option gives 8.
        /// </summary>
        double OptionValueToSliderValue
        {
            get
            {
                double sliderValue = 0;

                if (option.Value.ValueType == OptionValue.ValueTypes.Integer)
                {
                    sliderValue = Math.Round((float.Parse(string.Concat(option.Value.Value))));
                }
                else
                {
                    sliderValue = Math.Round((float.Parse(string.Concat(option.Value.Value))), 2);
                }
                return sliderValue;
            }
        }

    }
}
