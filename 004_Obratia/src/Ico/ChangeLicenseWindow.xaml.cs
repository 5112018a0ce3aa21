/*
 * A dialog for choosing one of four license levels by radio button. Each radio button's Checked
 * handler stores its level in the license field. The License setter works the other way: it writes
 * the field, clears all four buttons and then checks the one that matches. OK closes the dialog
 * with DialogResult true so the caller can read License afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico
{
    public partial class ChangeLicenseWindow : Window
    {
        /// <summary>
        /// The members are numbered 0 to 3, Unlicensed through Max, so casts to and from int follow
        /// that order.
        /// </summary>
        public enum LicenseType
        {
            Unlicensed = 0,
            Standard,
            Pro,
            Max
        };

        /// <summary>
        /// Starts at the enum default, Unlicensed, until a button is checked or License is set.
        /// </summary>
        private LicenseType license;

        // Constructor
        public ChangeLicenseWindow()
        {
            InitializeComponent();
        }

        private void unlicensedRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            license = LicenseType.Unlicensed;
        }

        private void standardRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            license = LicenseType.Standard;
        }

        private void proRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            license = LicenseType.Pro;
        }

        private void maxRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            license = LicenseType.Max;
        }

        private void Okbutton_Click(object sender, RoutedEventArgs e)
        {
            // WPF allows DialogResult to be set only on a window opened with ShowDialog and throws
            // otherwise.
            this.DialogResult = true;
            this.Close();
        }

        // License to get or set
        public LicenseType License
        {
            get
            {
                return license;
            }
            set
            {
                license = value;

                // Update Radio Buttons
                unlicensedRadioButton.IsChecked = false;
                standardRadioButton.IsChecked = false;
                proRadioButton.IsChecked = false;
                maxRadioButton.IsChecked = false;

                // A value outside the four named members, such as (LicenseType)7 cast from an int,
                // matches no branch and leaves every button unchecked.
                if (license == LicenseType.Unlicensed)
                    unlicensedRadioButton.IsChecked = true;
                else if (license == LicenseType.Standard)
                    standardRadioButton.IsChecked = true;
                else if (license == LicenseType.Pro)
                    proRadioButton.IsChecked = true;
                else if (license == LicenseType.Max)
                    maxRadioButton.IsChecked = true;
            }
        }
    }
}
