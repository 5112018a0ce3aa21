/*
 * Wraps a LicenseModel for display, with a settable flag that marks a legacy license; the product
 * and option subclasses take the model through their own constructors.
 */
namespace Obratia.Ico.License
{
    public class LicenseViewModel : ViewModelBase
    {
        protected LicenseModel licenseModel;
        protected bool isLegacyLicense;

        public LicenseViewModel()
        {
        }

        /// <summary>
        /// The subclasses call the parameterless base constructor and then assign the protected
        /// field themselves.
        /// </summary>
        public LicenseViewModel(LicenseModel licenseModel)
        {
            this.licenseModel = licenseModel;
        }

        public LicenseModel LicenseModel { get { return licenseModel; } }

        public bool IsLegacyLicense
        {
            get { return isLegacyLicense; }
            set { isLegacyLicense = value; }
        }
    }

    public class LicenseViewModelProduct : LicenseViewModel
    {
        public LicenseViewModelProduct(LicenseModel licenseModel)
        {
            this.licenseModel = licenseModel;
        }
    }

    public class LicenseViewModelOption : LicenseViewModel
    {
        public LicenseViewModelOption(LicenseModel licenseModel)
        {
            this.licenseModel = licenseModel;
        }
    }
}
