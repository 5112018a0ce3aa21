using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Obratia.Soa.Application.Pipeline.ViewModel;
using Obratia.Soa.Media;

using Brushes=System.Windows.Media.Brushes;
using TextBox=System.Windows.Controls.TextBox;
using Popup=System.Windows.Controls.Primitives.Popup;

namespace Obratia.Soa.Application.Pipeline.Controls
{
    /// <summary>
    /// TimeCodePopup shows simple timecode input popup in the timeline screen.
    /// </summary>
    public class TimeCodePopup : Popup
    {
        /// <summary>
        /// Parses the typed text; its CurrentValue is the source of the binding that feeds Value.
        /// </summary>
        private TimeCodeAdapter timeCodeAdapter;
        /// <summary>
        /// The only element allowed as the popup's Child; OnChildPropertyChanged puts it back
        /// whenever anything else is assigned.
        /// </summary>
        private UIElement logicalTreeRoot;

        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Initializes the <see cref="TimeCodePopup"/> class.
        /// </summary>
        static TimeCodePopup()
        {
            // The default is 29.97 fps non-drop. Value binds two-way by default, so a binding set
            // by the host writes the committed timecode back.
            ValueProperty = DependencyProperty.Register(
                "Value",
                typeof(TimeCode),
                typeof(TimeCodePopup),
                new FrameworkPropertyMetadata(new TimeCode(29.97, false), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            // The Child metadata is overridden only to add a change callback, so the popup's
            // content cannot be replaced from outside.
            ChildProperty.OverrideMetadata(typeof(TimeCodePopup), new FrameworkPropertyMetadata(null, OnChildPropertyChanged));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCodePopup"/> class.
        /// </summary>
        /// <param name="frameRate">The frame rate.</param>
        /// <param name="dropFrame">if set to <c>true</c> [drop frame].</param>
        public TimeCodePopup(double frameRate, bool dropFrame)
        {
            // Text box and icon are configured first because MakeLogicalTree places them into the
            // tree.
            InitializeTextBox();
            InitializeTimeCodeAdapter(frameRate, dropFrame);
            InitializeModeIconAndPath();
            // This must run last: it sets logicalTreeRoot before assigning Child, so the Child
            // callback sees the same element and does not reassign it.
            MakeLogicalTree();
        }

        /// <summary>
        /// Gets or sets the TimeCode value.
        /// </summary>
        /// <value>
        /// The TimeCode value.
        /// </value>
        public TimeCode Value
        {
            get { return GetValue(ValueProperty) as TimeCode; }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the mode icon.
        /// </summary>
        /// <value>
        /// The mode icon.
        /// </value>
        public ModeIcon Icon { get; set; }

        /// <summary>
        /// Gets the value of <see cref="ChildProperty"/> dependency property.
        /// </summary>
        private new UIElement Child
        {
            get { return GetValue(ChildProperty) as UIElement; }
            set { SetValue(ChildProperty, value); }
        }

        /// <summary>
        /// Called before the <see cref="UIElement.PreviewTextInput"/> event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character is checked. Digits, ':', ';' and '.' are let through and
            // everything else is swallowed. Empty text passes unchanged.
            if (!string.IsNullOrEmpty(e.Text))
            {
                bool isText = char.IsDigit(e.Text, 0);
                bool isSemicolon = e.Text[0] == ':';
                bool isColon = e.Text[0] == ';';
                bool isDot = e.Text[0] == '.';
                if (!isText && !isSemicolon && !isColon && !isDot)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Called when an un-handled <see cref="UIElement.PreviewKeyUp"/> attached event reaches an 
        /// element in its route that is derived from this class. Implement this method to add 
        /// class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.KeyEventArgs"/> that contains 
        /// the event data.</param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // Return commits the text and closes the popup. Escape closes without touching the
            // adapter, so Value keeps its previous timecode.
            switch (e.Key)
            {
                case Key.Return:
                    // The input string must be set before the update, which parses it into
                    // CurrentValue; it is then assigned to Value so any host binding receives it.
                    timeCodeAdapter.InputString = textField.Text;
                    timeCodeAdapter.UpdateCurrentValueFromInput();
                    Value = timeCodeAdapter.CurrentValue;
                    IsOpen = false;
                    e.Handled = true;
                    break;
                case Key.Escape:
                    IsOpen = false;
                    e.Handled = true;
                    break;
            }

            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// Called when the popup is opened.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            // Focus goes to the box so typing starts at once. The icon is redrawn on every
            // opening, so a change to Icon between openings is shown.
            textField.Focus();

            if (Icon == ModeIcon.Subtract)
            {
                DrawMinusSign();
            }
            else
            {
                DrawPlusSign();
            }

            base.OnOpened(e);
        }

        private TextBox textField = new TextBox();
        private Border modeIcon = new Border();
        private Path iconPath = new Path();

        private static void OnChildPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            TimeCodePopup timeCodePopup = obj as TimeCodePopup;
            if (timeCodePopup != null)
            {
                timeCodePopup.OnChildPropertyChanged(args.NewValue as UIElement);
            }
        }

        /// <summary>
        /// Any other child is replaced by logicalTreeRoot. That assignment re-enters this method,
        /// and the equality check ends the recursion.
        /// </summary>
        private void OnChildPropertyChanged(UIElement newChild)
        {
            if (newChild != logicalTreeRoot)
            {
                Child = logicalTreeRoot;
            }
        }

        /// <summary>
        /// Initializes the text box, setting the initial style and properties.
        /// </summary>
        private void InitializeTextBox()
        {
            textField.Width = 80;
            textField.VerticalContentAlignment = VerticalAlignment.Center;
            textField.TextAlignment = TextAlignment.Left;
            // Eleven characters fit a full "hh:mm:ss:ff" timecode.
            textField.MaxLength = 11;
            textField.MaxLines = 1;
            textField.BorderBrush = Brushes.Black;
            textField.Background = Brushes.White;
            textField.Foreground = Brushes.Black;
            textField.BorderThickness = new Thickness(1);
            textField.Margin = new Thickness(4, 0, 0, 0);
        }

        /// <summary>
        /// Initializes the time code adapter.
        /// </summary>
        /// <param name="frameRate">The frame rate.</param>
        /// <param name="dropFrame">if set to <c>true</c> [drop frame].</param>
        private void InitializeTimeCodeAdapter(double frameRate, bool dropFrame)
        {
            timeCodeAdapter = new TimeCodeAdapter(frameRate, dropFrame);
            Binding binding = new Binding("CurrentValue") { Source = timeCodeAdapter };
            SetBinding(ValueProperty, binding);
        }

        /// <summary>
        /// Initializes the mode icon border and path.
        /// </summary>
        private void InitializeModeIconAndPath()
        {
            modeIcon.Padding = new Thickness(3);
            modeIcon.Background = Brushes.Black;
            modeIcon.BorderBrush = Brushes.Gray;
            modeIcon.BorderThickness = new Thickness(1);
            modeIcon.CornerRadius = new CornerRadius(3);

            iconPath.Width = 15;
            iconPath.Height = 15;
            iconPath.Stroke = Brushes.White;
            iconPath.StrokeThickness = 4;
            iconPath.HorizontalAlignment = HorizontalAlignment.Center;
            iconPath.VerticalAlignment = VerticalAlignment.Center;
            iconPath.StrokeStartLineCap = PenLineCap.Round;
            iconPath.StrokeEndLineCap = PenLineCap.Round;

            modeIcon.Child = iconPath;
        }

        /// <summary>
        /// Draws minus sign in icon.
        /// </summary>
        private void DrawMinusSign()
        {
            // Coordinates are in the path's own 15 by 15 box, so the minus runs from (0, 7.5) to
            // (15, 7.5).
            double leftX = 0;
            double rightX = iconPath.Width;
            double middleY = iconPath.Height / 2;

            LineGeometry hLine = new LineGeometry();
            hLine.StartPoint = new Point(leftX, middleY);
            hLine.EndPoint = new Point(rightX, middleY);
            // Freezing makes the geometry read-only before it is handed to the path.
            hLine.Freeze();

            iconPath.Data = hLine;
        }

        /// <summary>
        /// Draws plus sign in icon.
        /// </summary>
        private void DrawPlusSign()
        {
            double leftX = 0;
            double rightX = iconPath.Width;
            double middleY = iconPath.Height / 2;

            LineGeometry hLine = new LineGeometry();
            hLine.StartPoint = new Point(leftX, middleY);
            hLine.EndPoint = new Point(rightX, middleY);

            // The vertical stroke of the plus runs at x = 7.5, from y = 0 to y = 15, and crosses
            // the horizontal one at its centre.
            double middleX = iconPath.Width / 2;
            double topY = 0;
            double bottomY = iconPath.Height;

            LineGeometry vLine = new LineGeometry();
            vLine.StartPoint = new Point(middleX, topY);
            vLine.EndPoint = new Point(middleX, bottomY);

            GeometryGroup plusSign = new GeometryGroup();
            plusSign.Children.Add(hLine);
            plusSign.Children.Add(vLine);
            plusSign.Freeze();


            iconPath.Data = plusSign;
        }

        /// <summary>
        /// Adds textbox and mode icon to border and border to stackpanel, the root of the logical tree.
        /// </summary>
        private void MakeLogicalTree()
        {                      
            Border rootBorder = new Border();
            rootBorder.BorderThickness = new Thickness(1.5);
            rootBorder.Background = Brushes.Black;
            rootBorder.BorderBrush = Brushes.Gray;
            rootBorder.Padding = new Thickness(5);
            rootBorder.CornerRadius = new CornerRadius(2);

            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Margin = new Thickness(5);

            // The icon is added before the text box so it sits to the left of the input.
            stackPanel.Children.Add(modeIcon);
            stackPanel.Children.Add(textField);

            rootBorder.Child = stackPanel;
            
            logicalTreeRoot = rootBorder;

            Child = logicalTreeRoot;
        }

        public enum ModeIcon
        {
            Add,
            Subtract
        }
    }
}
