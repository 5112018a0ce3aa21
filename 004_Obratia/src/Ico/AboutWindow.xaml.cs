/*
 * Shows an About window whose bindings resolve against the window itself, exposing a localized
 * version label, build-channel flags and a progress caption. The constructor starts a separate
 * thread that walks a fixed list of localized captions, pushes each one onto the UI thread through
 * the dispatcher and then sleeps for that caption's duration. With the durations listed, the
 * captions change over about 5.8 seconds (1000+1300+700+1400+400+1000 ms), after which the thread
 * ends and the last caption stays on screen.
 */
namespace Obratia.Ico {
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using TranslationMarkupExtension;

    /// <summary>
    ///     Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window {
        /// <summary>
        /// Defaults to false; nothing in this class changes it.
        /// </summary>
        public static readonly DependencyProperty IsAnimatingProperty = DependencyProperty.Register("IsAnimating",
            typeof (bool),
            typeof (AboutWindow),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ProgressTextProperty = DependencyProperty.Register("ProgressText",
            typeof (string), typeof (AboutWindow),
            new UIPropertyMetadata(""));

        /// <summary>
        /// Defaults to Collapsed; nothing in this class changes it, so the caption stays hidden
        /// unless it is set from outside.
        /// </summary>
        public static readonly DependencyProperty ProgressVisibilityProperty =
            DependencyProperty.Register("ProgressVisibility", typeof (Visibility),
                typeof (AboutWindow),
                new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The captions are looked up once, when the field initializer runs just before the
        /// constructor body, so later language changes do not affect them. The last entry reuses
        /// the first entry's key.
        /// </summary>
        private ProgressTextObject[] progressTextObjects = new ProgressTextObject[] {
            new ProgressTextObject {
                text     = TranslationManager.Instance.GetStringResource("AboutWindowProgress.SettingUpConnections"),
                duration = 1000
            },
            new ProgressTextObject {
                text     = TranslationManager.Instance.GetStringResource("AboutWindowProgress.OptimizingEncodingSystem"),
                duration = 1300
            },
            new ProgressTextObject
            {
                text     = TranslationManager.Instance.GetStringResource("AboutWindowProgress.UpdatingCache"),
                duration = 700
            },
            new ProgressTextObject
            {
                text     = TranslationManager.Instance.GetStringResource("AboutWindowProgress.UIPreprocessing"),
                duration = 1400
            },
            new ProgressTextObject
            {
                text     = TranslationManager.Instance.GetStringResource("AboutWindowProgress.SettingUpFalconIntegration"),
                duration = 400
            },
            new ProgressTextObject {
                text     = TranslationManager.Instance.GetStringResource("AboutWindowProgress.SettingUpConnections"),
                duration = 1000
            }
        };

        public AboutWindow() {
            InitializeComponent();

            // Pointing the DataContext at the window lets the XAML bind straight to the properties
            // below.
            DataContext  = this;

            // Sets the first caption right away so the window does not open with empty text before
            // the thread's first dispatched update runs.
            ProgressText = progressTextObjects[0].text;
            Thread thread = new Thread(() => {
                foreach (ProgressTextObject progressTextObject in progressTextObjects) {
                    // Dependency properties can only be set on the window's dispatcher thread, so
                    // each caption is queued there at Send priority rather than assigned from this
                    // thread.
                    Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() => {
                        try {
                            ProgressText = progressTextObject.text;
                        } catch {
                        }
                    }));
                    // Each caption stays visible for its duration, because the next one is queued
                    // only after the sleep.
                    Thread.Sleep(progressTextObject.duration);
                }
            });
            thread.Start();
        }

        public string AssemblyVersion {
            get {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return TranslationManager.Instance.GetStringResource("AboutWindowVersion") + " " + version.Major + "." +
                       version.Minor + "." + version.Build + "." + version.Revision;
            }
        }

        public bool IsAlpha {
            get { return App.IsAlpha; }
        }

        public bool IsAnimating {
            get { return (bool) GetValue(IsAnimatingProperty); }
            set { SetValue(IsAnimatingProperty, value); }
        }

        public bool IsBeta {
            get { return App.IsBeta; }
        }

        public bool IsDev {
            get { return App.IsDev; }
        }

        public static bool IsRelease {
            // Only true when none of the alpha, beta or dev flags are set.
            get { return !(App.IsAlpha || App.IsBeta || App.IsDev); }
        }

        public string ProgressText {
            get { return (string) GetValue(ProgressTextProperty); }
            set { SetValue(ProgressTextProperty, value); }
        }

        public Visibility ProgressVisibility {
            get { return (Visibility) GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }

        private class ProgressTextObject {
            /// <summary>
            /// Milliseconds the caption stays shown, passed to Thread.Sleep.
            /// </summary>
            public int    duration;
            public string text;
        }
    }
}
