/*
 * Covers a content swap with a fade through black. Setting CurrentContent to an element shows a
 * cover rectangle and animates its brush from transparent to opaque black. When that finishes, the
 * siblings in the parent panel are shown or hidden so that only the new content and any faders
 * stay visible, and a second animation fades the cover back to transparent and then hides it.
 * Setting it to null hides the cover without fading.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obratia.Ico.CustomControls
{
	/// <summary>
	/// Interaction logic for ContentFader.xaml
	/// </summary>
	public partial class ContentFader : UserControl
	{
        public static readonly DependencyProperty CurrentContentProperty = DependencyProperty.Register("CurrentContent", typeof(UIElement),
            typeof(ContentFader), new UIPropertyMetadata(CurrentContentChanged));

        public UIElement CurrentContent
        {
            get { return (UIElement)GetValue(CurrentContentProperty); }
            set { SetValue(CurrentContentProperty, value); }
        }

        private static void CurrentContentChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Each change makes a new brush, so the fade always begins at full transparency.
            if ((dependencyObject as ContentFader).CurrentContent != null)
            {
                (dependencyObject as ContentFader).CoverRectangle.Visibility = Visibility.Visible;

                SolidColorBrush brush = new SolidColorBrush(fromColor);
                (dependencyObject as ContentFader).CoverRectangle.Fill = brush;
                brush.BeginAnimation(SolidColorBrush.ColorProperty, (dependencyObject as ContentFader).fadeAnimation);
            }
            else
            {
                (dependencyObject as ContentFader).CoverRectangle.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Transparent black and opaque black, the two ends of both fades.
        /// </summary>
        static Color fromColor = Color.FromArgb(0, 0, 0, 0);
        static Color toColor = Color.FromArgb(255, 0, 0, 0);

        ColorAnimation fadeAnimation;
        ColorAnimation fadeInAnimation;

        /// <summary>
        /// Each half of the fade lasts 300 ms, so a full swap takes about 600 ms.
        /// </summary>
        private const int FADE_TIME = 300; // in milliseconds

        public ContentFader()
        {
            InitializeComponent();
            
            // Each fader owns its animations, so completion handlers act on this instance.
            fadeAnimation = new ColorAnimation(toColor, new Duration(new System.TimeSpan(0, 0, 0, 0, FADE_TIME)));
            fadeInAnimation = new ColorAnimation(fromColor, new Duration(new System.TimeSpan(0, 0, 0, 0, FADE_TIME)));

            // Fading out leads into the visibility swap, and fading back in ends by hiding the
            // cover.
            fadeAnimation.Completed += new System.EventHandler(fadeAnimation_Completed);
            fadeInAnimation.Completed += new System.EventHandler(fadeInAnimation_Completed);
        }

        void fadeInAnimation_Completed(object sender, System.EventArgs e)
        {
            CoverRectangle.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs while the cover is fully opaque, so the visibility swap is not seen. Requires
        /// Parent to be a Panel, and CurrentContent must be one of its children to remain visible.
        /// </summary>
        void fadeAnimation_Completed(object sender, System.EventArgs e)
        {
            foreach (UIElement element in ((Parent as Panel).Children))            
            {                
                if (element.Equals(CurrentContent) || element is ContentFader)
                {
                    element.Visibility = Visibility.Visible;                  
                }
                else
                {
                    element.Visibility = Visibility.Hidden;
                }
            }

            {
                // Starts from opaque black on a new brush and fades back to transparent.
                SolidColorBrush brush = new SolidColorBrush(toColor);
                CoverRectangle.Fill = brush;
                brush.BeginAnimation(SolidColorBrush.ColorProperty, fadeInAnimation);
            }
        }
	}
}
