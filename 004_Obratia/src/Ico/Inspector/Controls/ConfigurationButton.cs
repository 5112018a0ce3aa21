/*
 * Presents one configuration Option in the inspector as a button. AttachOption must be called
 * first: it stores the option and its OptionControl, sets the label and height, and subscribes to
 * the click and to three option events. A click is forwarded to option.SendEvent with a null
 * argument. A state change re-reads Enabled and the height, and a configuration change re-reads
 * the label as well. DetachOption removes the same four handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector.Controls
{
    public class ConfigurationButton : Button, ControlInterface
    {
        enum Parameters
        {
            label
        }

        private Option option;
        private OptionControl optionControl;

        /// <summary>
        /// The label is replaced only when the OptionControl returns a non-null label parameter, so
        /// a missing parameter keeps the previous content. The initial empty value is always
        /// overwritten by the call result.
        /// </summary>
        private void Initialize()
        {
            string parameter = "";
            if( ( parameter = optionControl.GetParameter( Parameters.label.ToString() ) ) != null )
            {
                this.Content = parameter;
            }

            UpdateState();
        }

        /// <summary>
        /// The height is reapplied from LookAndFeel on every state change, not only on attach.
        /// </summary>
        private void UpdateState()
        {
            this.IsEnabled = option.Enabled;
            this.Height = LookAndFeel.optionButtonHeight;
        }

        #region ControlInterface Members

        /// <summary>
        /// Initialize runs before the handlers are attached, so this first pass does not depend on
        /// any option event firing.
        /// </summary>
        public void AttachOption( Option option, OptionControl optionControl )
        {
            this.option = option;
            this.optionControl = optionControl;

            Initialize();

            this.Click += new RoutedEventHandler( ConfigurationButton_Click );
            option.OptionOptionValueChanged += new OptionChanged( option_OptionOptionValueChanged );
            option.OptionStateChanged += new OptionChanged( option_OptionStateChanged );

            option.OptionConfigurationChanged += new OptionChanged( option_OptionConfigurationChanged );
        }


        private void ConfigurationButton_Click( object sender, EventArgs e )
        {
            option.SendEvent( null );
        }

        /// <summary>
        /// Removing a newly created delegate works because delegate removal matches by target and
        /// method. AttachOption must have run first, since option is dereferenced here.
        /// </summary>
        public void DetachOption()
        {
            this.Click -= new RoutedEventHandler( ConfigurationButton_Click );
            option.OptionOptionValueChanged -= new OptionChanged( option_OptionOptionValueChanged );
            option.OptionStateChanged -= new OptionChanged( option_OptionStateChanged );
            option.OptionConfigurationChanged -= new OptionChanged( option_OptionConfigurationChanged );
        }

        void option_OptionConfigurationChanged( object sender, ConfigurationEventArgs e )
        {
            Initialize();
        }

        void option_OptionStateChanged( object sender, ConfigurationEventArgs e )
        {
            UpdateState();
        }

        void option_OptionOptionValueChanged( object sender, ConfigurationEventArgs e )
        {
            UpdateControlValue();
        }

        public void UpdateControlValue()
        {

        }

        #endregion
    }
}
