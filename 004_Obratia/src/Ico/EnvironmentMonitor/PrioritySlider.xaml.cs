/*
 * Pairs a slider with a text box for a priority kept within fixed limits, and reports settled
 * values through OnNewSliderValueReady on the UI thread, with a wait cursor shown around the
 * handler. A drag is tracked by _dragInProgress and reported once, when it completes, if the value
 * moved. Arrow keys, left-button release and the mouse wheel arm a one-second timer that reports
 * only if the value differs from the one recorded when the burst of input began. Any value change
 * outside a drag also reports at once through ValueChanged. The text box accepts only sign and
 * digit input and, on Enter or loss of focus, clamps the number to the limits and moves the
 * slider.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obratia.Ico;
using System.Timers;
using System.Threading;
using Obratia.Ico.License;
using TranslationMarkupExtension;

namespace Obratia.Ico.EnvironmentMonitor
{
    /// <summary>
    /// Interaction logic for PrioritySliderTwoWay.xaml
    /// </summary>
    public partial class PrioritySliderTwoWay : UserControl
    {
        /// <summary>
        /// The slider's limits; ValidatePriorityRange clamps the text box's and the editor's values
        /// to them.
        /// </summary>
        public static readonly long MaxPriorityValue = 10L;
        public static readonly long MinPriorityValue = -10L;
        /// <summary>
        /// Handlers receive the slider's Tag and its value truncated to long.
        /// </summary>
        public delegate void NewSliderValueReadyHandler(object tag, long value); 

        public enum MonitorContext
        {
            ShowNewJobValue = 0,
            ShowCurrentJobValue,
        }

        /// <summary>
        /// True from DragStarted to DragCompleted; while it is set, the key, mouse and ValueChanged
        /// handlers do not report.
        /// </summary>
        bool _dragInProgress = false;
        public event NewSliderValueReadyHandler OnNewSliderValueReady;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its handler
        /// goes through the Dispatcher.
        /// </summary>
        System.Timers.Timer _sliderChangeTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// The slider value when the timer was first armed in a burst of input; compared with the
        /// current value when the timer elapses.
        /// </summary>
        double _pendingValue = 0;
        /// <summary>
        /// The value when the drag began, used by DragCompleted to skip reporting a drag that ended
        /// where it started.
        /// </summary>
        double _startDragValue = 0;

        public PrioritySliderTwoWay()
        {
            InitializeComponent();
            _sliderChangeTimer.Enabled = false;
            _sliderChangeTimer.Elapsed += new ElapsedEventHandler(sliderChangeTimer_Elapsed);
            PrioritySliderControl.Minimum = MinPriorityValue;
            PrioritySliderControl.Maximum = MaxPriorityValue;
        }

        /// <summary>
        /// Example: 15 becomes 10, -12 becomes -10, and 3 is unchanged; the limits are read through
        /// PrioritySlider, which inherits these statics.
        /// </summary>
        public static long ValidatePriorityRange(long value)
        {
            if (value < PrioritySlider.MinPriorityValue)
            {
                value = PrioritySlider.MinPriorityValue;
            }
            else if (value > PrioritySlider.MaxPriorityValue)
            {
                value = PrioritySlider.MaxPriorityValue;
            }

            return value;
        }

        private void DoNotifyNewSliderValue()
        {
            // Disarms the timer so that this immediate report is not followed by a second one from
            // it.
            _sliderChangeTimer.Enabled = false;

            // The value is read when the queued delegate runs, not when it is queued.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
            {
                if (OnNewSliderValueReady != null)
                {
                    MainApplicationWindowViewModel.Instance.ShowWaitCursor();
                    // The cast truncates, so 3.7 is reported as 3.
                    OnNewSliderValueReady(PrioritySliderControl.Tag, (long)PrioritySliderControl.Value);
                    MainApplicationWindowViewModel.Instance.RestoreCursor();
                }
            });
        }

        private void PrioritySliderControl_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _dragInProgress = false;

            // Reports only when the drag moved the value.
            if(_startDragValue != PrioritySliderControl.Value)
                DoNotifyNewSliderValue();
        }

        private void PrioritySliderControl_DragStarted(object sender, DragStartedEventArgs e)
        {
            _dragInProgress = true;
            _sliderChangeTimer.Enabled = false;
            _startDragValue = PrioritySliderControl.Value;
        }

        private void PrioritySliderControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (_dragInProgress)
                return;

            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                // While armed, disabling and re-enabling restarts the countdown and keeps the
                // first recorded value; otherwise the current value is recorded as the start of
                // the burst.
                if (_sliderChangeTimer.Enabled)
                {
                    _sliderChangeTimer.Enabled = false;
                }
                else
                {
                    _pendingValue = PrioritySliderControl.Value;
                }

                _sliderChangeTimer.Enabled = true;
            }
        }

        private void PrioritySliderControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragInProgress)
                return;

            if (_sliderChangeTimer.Enabled)
            {
                _sliderChangeTimer.Enabled = false;
            }
            else
            {
                _pendingValue = PrioritySliderControl.Value;
            }

            _sliderChangeTimer.Enabled = true;
        }

        private void PrioritySliderControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_dragInProgress)
                return;

            if (_sliderChangeTimer.Enabled)
            {
                _sliderChangeTimer.Enabled = false;
            }
            else
            {
                _pendingValue = PrioritySliderControl.Value;
            }

            _sliderChangeTimer.Enabled = true;
        }

        private void PrioritySliderControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;

            if (slider != null)
            {
                // The text box mirrors the truncated value.
                PriorityTextBoxControl.Text = ((long)slider.Value).ToString();
                // Every value change notifies at once, including ones set from the text box, which
                // also calls DoNotifyNewSliderValue after setting Value; a drag is reported once,
                // when it completes.
                if (!_dragInProgress)
                    DoNotifyNewSliderValue();
            }
        }

        private void sliderChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this._sliderChangeTimer.Enabled = false;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
            {
                // No report if the value is back where the burst started, for example one wheel
                // step up and one down within a second.
                if (_pendingValue != PrioritySliderControl.Value && OnNewSliderValueReady != null)
                {
                    MainApplicationWindowViewModel.Instance.ShowWaitCursor();
                    OnNewSliderValueReady(PrioritySliderControl.Tag, (long)PrioritySliderControl.Value);
                    MainApplicationWindowViewModel.Instance.RestoreCursor();
                }
            });
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter acts; a parse failure such as non-numeric text or overflow is swallowed,
            // leaving the text as typed.
            if (e.Key != Key.Return)
                return;

            _sliderChangeTimer.Enabled = false;
            TextBox textBox = sender as TextBox;

            if (textBox != null && !string.IsNullOrEmpty(textBox.Text))
            {
                try
                {
                    // Example: "25" is clamped to 10 and the box is rewritten to "10".
                    long value = PrioritySlider.ValidatePriorityRange(long.Parse(textBox.Text));

                    textBox.Text = value.ToString();

                    // Only when the truncated slider value differs; setting Value also raises
                    // ValueChanged, which reports on its own when no drag is in progress.
                    if ((long)PrioritySliderControl.Value != value)
                    {
                        PrioritySliderControl.Value = (double)value;
                        DoNotifyNewSliderValue();
                    }
                    
                    // Marked handled only after a successful parse.
                    e.Handled = true;
                }
                catch
                {
                    // ignored
                }
            } 
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            // Same path as Enter in TextBox_KeyUp, but the event is never marked handled.
            _sliderChangeTimer.Enabled = false;
            TextBox textBox = sender as TextBox;

            if (textBox != null && !string.IsNullOrEmpty(textBox.Text))
            {
                try
                {
                    long value = PrioritySlider.ValidatePriorityRange(long.Parse(textBox.Text));

                    textBox.Text = value.ToString();

                    if ((long)PrioritySliderControl.Value != value)
                    {
                        PrioritySliderControl.Value = (double)value;
                        DoNotifyNewSliderValue();
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Setting Handled rejects the whole input text; for example "-5" passes, while "5a" and
        /// "5-" are rejected.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Text))
            {
                for (int i = 0; i < e.Text.Length; i++)
                {
                    // && binds tighter than ||, so the current culture's negative sign is allowed
                    // only as the first character, while its positive sign and digits are allowed
                    // anywhere.
                    if (i == 0 && e.Text[i] == NumberFormatInfo.CurrentInfo.NegativeSign[0]
                        || e.Text[i] == NumberFormatInfo.CurrentInfo.PositiveSign[0]
                        || char.IsDigit(e.Text[i]))
                    {
                        continue;
                    }

                    e.Handled = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The same slider under a second name, through which its limits, range check and context are read.
    /// </summary>
    public class PrioritySlider : PrioritySliderTwoWay
    {
    }
}
