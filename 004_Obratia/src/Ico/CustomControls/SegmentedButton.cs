/*
 * A radio button with a SegmentType value for its style to use, plus a UI Automation peer that
 * reports the button as a selection item. Automation clients select it through the peer, which
 * posts the check to the dispatcher. The button then sets IsChecked and runs OnClick, so a
 * selection made by automation goes through the same click path as a mouse click.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;

namespace Obratia.Ico.CustomControls
{
    public class SegmentedButton : RadioButton
    {
        /// <summary>
        /// Holds SegmentType.InsideHorizontal until a value is set.
        /// </summary>
        public static readonly DependencyProperty SegmentTypeProperty =
            DependencyProperty.Register("SegmentType", typeof(SegmentType),
                typeof(SegmentedButton), new PropertyMetadata(SegmentType.InsideHorizontal)); 

        /// <summary>
        /// Points default style lookup at a theme style keyed to SegmentedButton.
        /// </summary>
        static SegmentedButton() 
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentedButton),
                new FrameworkPropertyMetadata(typeof(SegmentedButton)));

        }

        public SegmentType SegmentType 
        {
            get { return (SegmentType)GetValue(SegmentTypeProperty); }
            set{SetValue(SegmentTypeProperty,value);}
        }


        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SegmentedButtonAutomationPeer(this);
        }
        /// <summary>
        /// IsChecked is set before OnClick, so click handlers already see the button as checked.
        /// </summary>
        internal void OnUIAutomationPeerSetIsChecked()
        {
            IsChecked = true;
            OnClick();
        }
    }
    public class SegmentedButtonAutomationPeer : RadioButtonAutomationPeer, ISelectionItemProvider
    {
        //
        // Constructor
        //
        public SegmentedButtonAutomationPeer(SegmentedButton owner)
            : base(owner)
        {
        }
        protected override string GetClassNameCore()
        {
            return "SegmentedButton";
        }
        /// <summary>
        /// Does nothing when the button is already checked and throws InvalidOperationException
        /// otherwise.
        /// </summary>
        void ISelectionItemProvider.AddToSelection()
        {
            if(((SegmentedButton)Owner).IsChecked != true )
            {
                throw new InvalidOperationException("UIA_OperationCannotBePerformed" );
            }
        }

        bool System.Windows.Automation.Provider.ISelectionItemProvider.IsSelected
        {
            get { return (Owner as SegmentedButton).IsChecked.Value; }
        }

        /// <summary>
        /// The reverse of AddToSelection: throws while the button is checked and does nothing when
        /// it is unchecked.
        /// </summary>
        void System.Windows.Automation.Provider.ISelectionItemProvider.RemoveFromSelection()
        {
            if (((SegmentedButton)Owner).IsChecked == true)
            {
                throw new InvalidOperationException("UIA_OperationCannotBePerformed" );
            }
        }

        /// <summary>
        /// Throws when the control is disabled. Otherwise the check is queued at Background
        /// priority, so Select returns before IsChecked changes and the change waits behind
        /// higher-priority dispatcher work.
        /// </summary>
        void System.Windows.Automation.Provider.ISelectionItemProvider.Select()
        {
            if (!IsEnabled())
            {
                throw new InvalidOperationException();
            }

            var owner = Owner as SegmentedButton;
            Dispatcher.BeginInvoke(
                new ThreadStart(delegate
                {
                    owner.OnUIAutomationPeerSetIsChecked();
                }),
                System.Windows.Threading.DispatcherPriority.Background,
                new object[0]
            );
        }

        /// <summary>
        /// No containing selection provider is reported.
        /// </summary>
        IRawElementProviderSimple System.Windows.Automation.Provider.ISelectionItemProvider.SelectionContainer
        {
            get 
            {
                return null;
            }
        }
    }
}
