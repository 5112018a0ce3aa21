/*
 * Dialog for entering one or more serial numbers, with a route to buy licenses through an embedded
 * web store. The constructor wires the OK, Cancel and Purchase routed commands before
 * InitializeComponent; OK is enabled only while every entered key has an accepted length. Purchase
 * gathers eligible keys from the shared license collection, runs the store flow, activates each
 * key the store hands back and writes them, semicolon-separated, into the serial number box. The
 * caller reads OkSelected and SerialKeys after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Obratia.Commerce.EmbeddedWebStoreDotNet35;
using Obratia.Ico.Inspector;


namespace Obratia.Ico.License
{
    public partial class AddLicenseWindow : Window
    {
        private bool okSelected = false;
        /// <summary>
        /// Replaced by the caller's collection in the constructor; the window only reads it to pick
        /// the keys sent to the store.
        /// </summary>
        private ObservableCollection<LicenseViewModel> licenses = new ObservableCollection<LicenseViewModel>();

        public AddLicenseWindow(ObservableCollection<LicenseViewModel> licenses)
        {
            this.licenses = licenses;
            // Purchase Command stuff:
            CommandBinding PurchaseCommandBinding = new CommandBinding(
            Commands.PurchaseCommand,
            PurchaseOnExecute,
            PurchaseOnQueryEnabled);

            CommandManager.RegisterClassCommandBinding(typeof(AddLicenseWindow), PurchaseCommandBinding);
            this.CommandBindings.Add(PurchaseCommandBinding);

            //Button ok
            CommandBinding OkCommandBinding = new CommandBinding(
            Commands.OkCommand,
            OkOnExecute,
            OkOnQueryEnabled);

            CommandManager.RegisterClassCommandBinding(typeof(AddLicenseWindow), OkCommandBinding);
            this.CommandBindings.Add(OkCommandBinding);

            //Button cancel
            CommandBinding CancelCommandBinding = new CommandBinding(
            Commands.CancelCommand,
            CancelOnExecute,
            CancelOnQueryEnabled);

            CommandManager.RegisterClassCommandBinding(typeof(AddLicenseWindow), CancelCommandBinding);
            this.CommandBindings.Add(CancelCommandBinding);


            InitializeComponent();
        }

        public void PurchaseOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Major.Minor.Build of this assembly is sent to the store as the program version;
                // the revision part is dropped.
                Version programVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                WebStore webstore = new WebStore();
                List<string> licenseKeys = new List<string>();
                foreach (var license in licenses)
                {
                    // A non-blacklisted license with a serial number is sent if its activation
                    // status is Unknown or, failing that, if its product level is one of the six
                    // listed; licenses without a model or serial are skipped.
                    if (license.LicenseModel != null && !string.IsNullOrEmpty(license.LicenseModel.SerialNumber) && license.LicenseModel.CurrentActivationStatus == LicenseModel.ActivationStatus.Unknown && license.LicenseModel.CurrentBlacklistedStatus != LicenseModel.BlacklistedStatus.Blacklisted)
                    {
                        licenseKeys.Add(license.LicenseModel.SerialNumber);
                    }
                    else if (license.LicenseModel != null && !string.IsNullOrEmpty(license.LicenseModel.SerialNumber))
                    {
                        if (license.LicenseModel.ProductLevel == ProductLevel.SixEngineOld || license.LicenseModel.ProductLevel == ProductLevel.SixProOld ||
                                 license.LicenseModel.ProductLevel == ProductLevel.SixOld || license.LicenseModel.ProductLevel == ProductLevel.SixEngine ||
                                 license.LicenseModel.ProductLevel == ProductLevel.SixPro || license.LicenseModel.ProductLevel == ProductLevel.Six)
                        {
                            if (license.LicenseModel.CurrentBlacklistedStatus != LicenseModel.BlacklistedStatus.Blacklisted)
                            {
                                licenseKeys.Add(license.LicenseModel.SerialNumber);
                            }
                        }
                    }
                }

                List<string> resultLicenses = new List<string>();
                // The callback receives the keys returned by the store; each is activated through
                // LicenseManager, validated when activation returns 0, or has its failure message
                // shown. The callback returns 0 on every path.
                webstore.PurchaseWithActivation("Episode", licenseKeys, programVersion.Major.ToString() + "." + programVersion.Minor.ToString() + "." + programVersion.Build.ToString(), "Episode.PreferencePane.Windows", (ref List<string> keys) =>
                {
                    if (keys != null && keys.Count > 0)
                    {
                        var app = Application.Current as App;
                        // Activation runs only when the application object is an App; otherwise
                        // the keys are neither activated nor copied into the text box.
                        if (app != null)
                        {
                            string failureMessage;
                            foreach (string key in keys)
                            {
                                failureMessage = null;
                                if(LicenseManager.ActivateSerialNumber(key, out failureMessage) == 0)
                                {
                                    LicenseManager.ValidateActivation(key);
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(failureMessage))
                                    {
                                        MessageBox.Show(failureMessage, TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ActivatingLicenseFailedCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }
                            }
                            resultLicenses = keys;
                        }
                    }
                    return 0;
                });
                // Empty entries are skipped and the rest joined with semicolons, so keys "A", "",
                // "B" become "A;B", which SerialKeys splits apart again.
                if (resultLicenses != null && resultLicenses.Count > 0)
                {
                    string resultNumbers = string.Empty;
                    foreach (string item in resultLicenses)
                    {
                        if (item != string.Empty)
                        {
                            if (resultNumbers != string.Empty)
                            {
                                resultNumbers += ";";
                            }
                            resultNumbers += item;
                        }
                    }
                    textBoxSerialNumber.Text = resultNumbers;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the store flow or activation is reported in a dialog owned by
                // this window, and the window stays open.
                MessageBox.Show(this, ex.Message, TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("PurchaseLicenseFailedCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void PurchaseOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public void OkOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            okSelected = true;
            this.Close();
        }

        public void OkOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Re-evaluated by WPF's command system, so the OK button enables and disables as the
            // serial text changes.
            e.CanExecute = CheckSerialKeyFormat();
            e.Handled = true;
        }

        public void CancelOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            okSelected = false;
            this.Close();
        }

        public void CancelOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private bool CheckSerialKeyFormat()
        {
            // With no keys entered the loop does nothing and OK is enabled.
            foreach (string serialKey in SerialKeys)
            {
                // Each key must be exactly 32 or 33 characters long; nothing is trimmed, so spaces
                // count toward the length.
                if (serialKey.Length != 33 && serialKey.Length != 32) // 33 or 32 when Short Serial 
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stays false when the window is closed any way other than through OK.
        /// </summary>
        public bool OkSelected()
        {
            return okSelected;
        }

        public List<string> SerialKeys
        {
            get
            {
                List<string> result = new List<string>();
                string serialKeys = textBoxSerialNumber.Text;
                // Both ';' and ',' separate keys and empty pieces are dropped, so "K1;;K2," yields
                // two keys.
                var serialKeysParts = serialKeys.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var serialKeyPart in serialKeysParts)
                {
                    result.Add(serialKeyPart);
                }
                return result;
            }
        }
    }
}
