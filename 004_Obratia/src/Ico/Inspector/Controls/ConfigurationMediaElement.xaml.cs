/*
 * Drives a media preview in the inspector. Setting MediaSource points the MediaElement at the new
 * file and shows a wait animation; the MediaOpened or MediaFailed handler then picks the video,
 * audio or no-preview view, sets the time slider's range, and either plays or pauses. Play and
 * Pause start and stop a 50 ms timer that copies the playback position onto the time slider.
 * Volume, mute, loop and auto-play are held in static fields, so every instance shares them, and
 * each setter also writes the value to the application settings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Obratia.Ico;
using Obratia.Outrun.Ico;
using Obratia.Ico.Properties;
using Timer = System.Windows.Forms.Timer;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Interaction logic for ConfigurationMediaElement.xaml
    /// a media element will show the preview of the current item
    /// </summary>
    public partial class ConfigurationMediaElement : UserControl
    {
        /// <summary>
        /// Set while a slider width animation runs. Mouse enter or leave events that arrive during
        /// that time are ignored, not queued.
        /// </summary>
        private bool audioVolumeControlAnimating = false;
        private Storyboard audioVolumeControlStoryboard = new Storyboard();
        /// <summary>
        /// Static, so a change made in one instance applies to every ConfigurationMediaElement in
        /// the process.
        /// </summary>
        private static bool autoPlaying = false;

        private static bool looping = false;

        private static bool mute = false;

        /// <summary>
        /// Registered under the name "MediaSource"; its change callback forwards the new Uri to the
        /// instance method MediaSourceChanged(Uri).
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("MediaSource", typeof(Uri), typeof(ConfigurationMediaElement), new UIPropertyMetadata(null, MediaSourceChanged));

        /// <summary>
        /// Stays at the last non-muted level while muted, so unmuting can restore it.
        /// </summary>
        private static double volume = 0.5;

        /// <summary>
        /// A Windows Forms timer; it runs only between Play and Pause and refreshes the time slider
        /// on each tick.
        /// </summary>
        private Timer clock;
        private bool isPlaying;

        /// <summary>
        /// Creates new inspector.
        /// </summary>
        public ConfigurationMediaElement()
        {
            // No media is loaded yet, so this shows the no-preview view and the Play button.
            InitializeComponent();
            UpdateVisibility();
            UpdatePlayButton();
            audioVolumeControlStoryboard.Completed += new EventHandler(audioVolumeControlStoryboard_Completed);

            // Setting up commands
            CommandBinding playCommandBinding = new CommandBinding(IcoCommands.PlayInspectorMediaCommand, OnPlayInspectorMediaCommand, OnCanExecutePlayInspectorMediaCommand);
            // Registers each binding for this instance.
            CommandBindings.Add(playCommandBinding);

            // Pause and Play can always execute; backwards and forwards only when paused.
            CommandBinding pauseCommandBinding = new CommandBinding(IcoCommands.PauseInspectorMediaCommand, OnPauseInspectorMediaCommand, OnCanExecutePauseInspectorMediaCommand);
            CommandBindings.Add(pauseCommandBinding);

            CommandBinding backwardsCommandBinding = new CommandBinding(IcoCommands.BackwardsInspectorMediaCommand, OnBackwardsInspectorMediaCommand, OnCanExecuteBackwardsInspectorMediaCommand);
            CommandBindings.Add(backwardsCommandBinding);

            CommandBinding forwardCommandBinding = new CommandBinding(IcoCommands.ForwardsInspectorMediaCommand, OnForwardsInspectorMediaCommand, OnCanExecuteForwardsInspectorMediaCommand);
            CommandBindings.Add(forwardCommandBinding);

            clock = new Timer();
            clock.Interval = 50;
            clock.Tick += new EventHandler(clock_Tick);

            // Read before SetVolyme, because SetVolyme calls SetMute, which writes IsMute back to
            // the settings and would replace the stored value. SetMute(muted) runs last so the
            // stored mute state wins.
            bool muted = Settings.Default.MediaElementIsMute;
            SetVolyme(Settings.Default.MediaElementVolume);

            this.audioSlider.Value = Settings.Default.MediaElementVolume;

            SetMute(muted);

            this.IsLooping = Settings.Default.MediaElementIsLooping;
            this.loopButton.IsChecked = this.IsLooping;
        }

        /// <summary>
        /// Gets and sets whether we should automatically try to play the media element when its source is changed.
        /// </summary>
        public bool IsAutoPlaying
        {
            get { return autoPlaying; }
            set
            {
                // Stored in a static field, so all instances see the new value.
                autoPlaying = value;

                Settings.Default.MediaElementIsAutoPlay = autoPlaying;
            }
        }

        /// <summary>
        /// Gets and sets whether the medial element is looping or not.
        /// </summary>
        public bool IsLooping
        {
            get { return looping; }
            set
            {
                looping = value;

                Settings.Default.MediaElementIsLooping = looping;
            }
        }

        /// <summary>
        /// Gets and sets whether the volume is mute or not.
        /// </summary>
        public bool IsMute
        {
            get { return mute; }
            set
            {
                mute = value;

                Settings.Default.MediaElementIsMute = mute;
            }
        }

        private bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                // Every change also swaps the Play and Pause buttons through UpdatePlayButton.
                isPlaying = value;

                UpdatePlayButton();
            }
        }

        /// <summary>
        /// Gets the internal MediaElement
        /// </summary>
        public MediaElement MediaElement
        {
            get { return mediaElement; }
        }

        /// <summary>
        /// Gets and sets the path that this control will display in its preview.
        /// </summary>
        public Uri MediaSource
        {
            get
            {
                return (Uri)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        public double Volume 
        {
            get { return volume; }
            set
            {
                volume = value;

                Settings.Default.MediaElementVolume = volume;
            }
        }

        /// <summary>
        /// Called when the path changes. It will automatically load the preview. 
        /// </summary>
        /// <param name="path"></param>
        public void MediaSourceChanged(Uri path)
        {
            // Play followed by Pause starts loading the new source while leaving it paused. With
            // ScrubbingEnabled, a paused element still renders frames when its position changes.
            // Playback only begins later in mediaElement_MediaOpened, and only if auto-play is on.
            mediaElement.Source = path;

            mediaElement.ScrubbingEnabled = true;
            mediaElement.Play();
            mediaElement.Pause();

            // Controls stay disabled and the wait animation shows until MediaOpened or MediaFailed
            // calls UpdateVisibility.
            UpdateVisibilityLoading();
        }

        /// <summary>
        /// Updates the Play button so it shows the correct state
        /// </summary>
        public void UpdatePlayButton()
        {
            if (IsPlaying)
            {
                playButton.Visibility = Visibility.Hidden;
                pauseButton.Visibility = Visibility.Visible;
            }
            else
            {
                playButton.Visibility = Visibility.Visible;
                pauseButton.Visibility = Visibility.Hidden;
            }
        }

        private void UpdateVisibilityLoading()
        {
            // Disabling controlElement keeps the user from playing or seeking before the media has
            // opened.
            controlElement.IsEnabled = false;
            mediaElement.Visibility = Visibility.Hidden;
            audioElement.Visibility = Visibility.Hidden;
            noPreviewAvailableElement.Visibility = Visibility.Hidden;
            waitAnimation.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Updates the elements so only the correct items are shows.
        /// Such as if we have an audio file, but no video it will show a "weird" audio animation.
        /// </summary>
        public void UpdateVisibility()
        {
            waitAnimation.Visibility = Visibility.Hidden;

            // Video takes priority over audio. A file with audio only shows the audio animation. A
            // file with neither, or a failed load, shows the no-preview element with controls
            // disabled.
            if (mediaElement.HasVideo == true)
            {
                controlElement.IsEnabled = true;
                mediaElement.Visibility = Visibility.Visible;
                audioElement.Visibility = Visibility.Hidden;
                noPreviewAvailableElement.Visibility = Visibility.Hidden;
            }
            else if (mediaElement.HasAudio == true && mediaElement.HasVideo == false)
            {
                controlElement.IsEnabled = true;
                mediaElement.Visibility = Visibility.Hidden;
                audioElement.Visibility = Visibility.Visible;
                noPreviewAvailableElement.Visibility = Visibility.Hidden;
            }
            else // Not showing any preview
            {
                controlElement.IsEnabled = false;
                mediaElement.Visibility = Visibility.Hidden;
                audioElement.Visibility = Visibility.Hidden;
                noPreviewAvailableElement.Visibility = Visibility.Visible;
            }
        }

        private void audioPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowAudioVolumeControl(true);
        }

        private void audioPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            ShowAudioVolumeControl(false);
        }

        private void AudioSlider_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetVolyme(e.NewValue);
        }

        private void audioVolumeControlStoryboard_Completed(object sender, EventArgs e)
        {
            // Only a hide animation starts from a width above zero (40). After it, the slider is
            // collapsed to Hidden. A show animation leaves the slider visible.
            if (audioVolumeControlStoryboard.Children.Count > 0)
            {
                DoubleAnimation doubleAnimation = audioVolumeControlStoryboard.Children[0] as DoubleAnimation;

                if (doubleAnimation != null)
                {
                    double? from = doubleAnimation.From;

                    if (from > 0 && from != null)
                    {
                        audioSlider.Visibility = Visibility.Hidden;
                    }
                }
            }
            // The animation's FillBehavior is Stop, so stopping the storyboard returns Width to
            // its base value, which was set to the animation's target width.
            audioVolumeControlStoryboard.Stop();
            // Clearing the flag lets the next mouse enter or leave start a new animation.
            audioVolumeControlAnimating = false;
        }

        private void autoPlayButton_Checked(object sender, RoutedEventArgs e)
        {
            EnableAutoPlay(true);
        }

        private void autoPlayButton_Unchecked(object sender, RoutedEventArgs e)
        {
            EnableAutoPlay(false);
        }

        void clock_Tick(object sender, EventArgs e)
        {
            UpdateSliderPosition();
        }

        private void EnableAutoPlay(bool autoPlay)
        {
            IsAutoPlaying = autoPlay;
        }

        private void EnableLooping(bool looping)
        {
            IsLooping = looping;
        }

        private void loopButton_Checked(object sender, RoutedEventArgs e)
        {
            EnableLooping(true);
        }

        private void loopButton_Unchecked(object sender, RoutedEventArgs e)
        {
            EnableLooping(false);
        }

        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // When looping, only the position is reset; the element keeps playing, so the clip
            // starts over without a new Play call.
            if (IsLooping)
            {
                mediaElement.Position = new TimeSpan(0);
            }
            else
            {
                Pause();
            }
        }

        private void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The time slider and play state are reset, then UpdateVisibility picks a view from
            // what the element reports.
            this.timeSlider.Value = 0;
            this.Pause();
            UpdateVisibility();
        }

        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            timeSlider.Value = 0;
            timeSlider.Minimum = 0;
            // The time slider is measured in seconds. For example, a 90.5-second clip gives
            // Maximum = 90.5. If the duration has no TimeSpan, Maximum keeps its earlier value.
            Duration duration = mediaElement.NaturalDuration;
            if (duration.HasTimeSpan)
            {
                timeSlider.Maximum = mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
            }

            UpdateVisibility();

            // Loading always ends in Play or Pause, which also sets the buttons and starts or
            // stops the timer.
            if (IsAutoPlaying)
            {
                Play();
            }
            else
            {
                Pause();
            }
        }

        private static void MediaSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ConfigurationMediaElement mediaElementControl = obj as ConfigurationMediaElement;

            if (mediaElementControl != null)
            {
                mediaElementControl.MediaSourceChanged(args.NewValue as Uri);
            }
        }

        private void muteButton_Checked(object sender, RoutedEventArgs e)
        {
            SetMute(true);
        }

        private void muteButton_Unchecked(object sender, RoutedEventArgs e)
        {
            SetMute(false);
        }

        private void OnBackwardsInspectorMediaCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps back by 100 ms, then moves the slider to match, because the timer is stopped
            // while paused.
            mediaElement.Position -= TimeSpan.FromMilliseconds(100);
            UpdateSliderPosition();
        }

        private void OnCanExecuteBackwardsInspectorMediaCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute stays false while playing, so stepping works only when paused; Handled
            // stops the query from routing further.
            if (!IsPlaying)
                e.CanExecute = true;

            e.Handled = true;
        }

        private void OnCanExecuteForwardsInspectorMediaCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!IsPlaying)
                e.CanExecute = true;

            e.Handled = true;
        }

        private void OnCanExecutePauseInspectorMediaCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnCanExecutePlayInspectorMediaCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnForwardsInspectorMediaCommand(object sender, ExecutedRoutedEventArgs e)
        {
            mediaElement.Position += TimeSpan.FromMilliseconds(100);
            UpdateSliderPosition();
        }

        private void OnPauseInspectorMediaCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Pause();
        }

        private void OnPlayInspectorMediaCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Play();
        }

        private void Pause()
        {
            // Stopping the timer ends slider updates; from here on, the slider drives the position
            // through Slider_ValueChanged.
            mediaElement.Pause();
            IsPlaying = false;
            clock.Stop();
        }

        private void Play()
        {
            mediaElement.Play();
            IsPlaying = true;
            clock.Start();
        }

        private void SetMute(bool mute)
        {
            IsMute = mute;

            if (IsMute)
            {
                // Muting only zeroes the element's volume and leaves Volume as it is. For example,
                // with Volume 0.5, muting sets the element to 0.0, and unmuting sets it back to
                // 0.5.
                mediaElement.Volume = 0.0;
                // Keeps the toggle button in step when mute is set from code rather than by a
                // click.
                muteButton.IsChecked = true;
            }
            else
            {
                mediaElement.Volume = Volume;
                muteButton.IsChecked = false;
            }
        }

        private void SetVolyme(double volume)
        {
            // Stored first so SetMute(false) below restores this level and not the previous one.
            this.Volume = volume;
            mediaElement.Volume = Volume;

            // Zero volume is treated as mute. Dragging the slider to 0 turns mute on, and any
            // value above 0, such as 0.3, turns it off again.
            if (Volume == 0)
            {
                SetMute(true);

                return;
            }

            SetMute(false);
        }

        private void ShowAudioVolumeControl(bool show)
        {
            // A request that arrives mid-animation is dropped; the slider's state then depends on
            // the animation already running.
            if (audioVolumeControlAnimating)
            {
                return;
            }

            audioVolumeControlAnimating = true;
            double toWidth;
            double fromWidth = audioSlider.Width;
            double duration;
            if (show)
            {
                // Showing widens the slider from 0 to 40 over 0.1 s and makes it visible first so
                // the growth can be seen. Hiding shrinks it from 40 to 0 over 0.25 s and hides it
                // in the Completed handler.
                fromWidth = 0;
                toWidth = 40;
                audioSlider.Visibility = Visibility.Visible;
                duration = 0.1;
            }
            else
            {
                fromWidth = 40;
                toWidth = 0;
                duration = 0.25;
            }

            DoubleAnimation widthAnimation = new DoubleAnimation();
            widthAnimation.From = fromWidth;
            widthAnimation.To = toWidth;
            // With FillBehavior.Stop the animation releases Width when it ends. Width is set to
            // the target beforehand, so the slider keeps its final size.
            widthAnimation.FillBehavior = FillBehavior.Stop;
            widthAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));

            // A single storyboard is reused; clearing it leaves one animation at index 0, which is
            // what the Completed handler reads.
            audioVolumeControlStoryboard.Children.Clear();
            audioVolumeControlStoryboard.Children.Add(widthAnimation);

            Storyboard.SetTarget(audioVolumeControlStoryboard.Children[0], audioSlider);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));
            audioSlider.Width = toWidth;
            audioVolumeControlStoryboard.Begin();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Seeks only while paused. While playing, the timer writes the position onto the
            // slider, and seeking on each of those changes would pull playback back to the slider
            // value.
            if (!IsPlaying)
            {
                mediaElement.Position = TimeSpan.FromSeconds(e.NewValue);
            }
        }

        private void UpdateSliderPosition()
        {
            // Position is converted to seconds to match the slider's range set in
            // mediaElement_MediaOpened; UpdateLayout makes the thumb move at once.
            timeSlider.Value = mediaElement.Position.TotalSeconds;
            timeSlider.UpdateLayout();
        }
    }
}
