/*
 * Wraps a LicenseKey parsed from a serial string and adds two cached statuses, activation and
 * blacklisting, that start as Unknown. They change only when UpdateActivationStatus or
 * UpdateBlacklistedStatus query LicenseManager, which contacts the remote service, so callers must
 * call these before reading the statuses. Most properties are forwarded straight from the key,
 * Status turns the cached statuses into translated text, and IsHigherLicenseThan compares Weight.
 */
using Obratia.Ico.DataModel;
using TranslationMarkupExtension;

namespace Obratia.Ico.License
{
    public class LicenseModel
    {
        public enum ActivationStatus
        {
            Activated,
            Deactivated,
            Unknown
        }

        public enum BlacklistedStatus
        {
            Blacklisted,
            NotBlacklisted,
            Unknown
        }

        public enum Options 
        {
            Invalid,
            ProAudio,
            X264
        }

        private readonly LicenseKey licenseKey;
        /// <summary>
        /// Stays Unknown until UpdateActivationStatus runs; after that it is only ever Activated or
        /// Deactivated.
        /// </summary>
        private ActivationStatus activationStatus = ActivationStatus.Unknown;
        private BlacklistedStatus blacklistedStatus = BlacklistedStatus.Unknown;

        public LicenseModel(string licenseKey)
        {
            // Parsing happens here, so a bad serial fails at construction rather than at later
            // property reads.
            this.licenseKey = new LicenseKey(licenseKey);
        }

        public string SerialNumber
        {
            get { return this.licenseKey.SerialNumber; }
        }

        public string PublisherKey
        {
            get { return this.licenseKey.PublisherKey; }
        }

        public ActivationStatus CurrentActivationStatus
        {
            get { return this.activationStatus; }
            private set { this.activationStatus = value; }
        }

        public bool IsProduct
        {
            get { return this.licenseKey.IsProduct; }
        }

        public bool IsEngine
        {
            get { return this.licenseKey.IsEngine; }
        }

        public bool IsOption
        {
            get { return this.licenseKey.IsOption; }
        }

        public bool IsTrial
        {
            get { return this.licenseKey.IsTrial; }
        }

        public ProductLevel ProductLevel
        {
            get { return this.licenseKey.ProductLevel; }
        }

        public BlacklistedStatus CurrentBlacklistedStatus
        {
            get { return this.blacklistedStatus; }
            private set { this.blacklistedStatus = value; }
        }

        public string ProductNameSuffix
        {
            get { return this.licenseKey.ProductNameSuffix; }
        }

        public string Name
        {
            get { return this.licenseKey.Name; }
        }

        /// <summary>
        /// Unknown activation shows the InvalidLicense text, so a license whose status was never
        /// refreshed reads as invalid.
        /// </summary>
        public string Status
        {
            get
            {
                string result = string.Empty;

                switch (this.CurrentActivationStatus)
                {
                    case ActivationStatus.Activated:
                        result = TranslationManager.Instance.GetStringResource("ActivatedLicense");
                        break;
                    case ActivationStatus.Deactivated:
                        result = TranslationManager.Instance.GetStringResource("DeactivatedLicense");
                        break;
                    case ActivationStatus.Unknown:
                        result = TranslationManager.Instance.GetStringResource("InvalidLicense");
                        break;
                }

                // Checked after the switch so a blacklisted license always shows the blacklisted
                // text, whatever its activation status.
                if (this.CurrentBlacklistedStatus == BlacklistedStatus.Blacklisted)
                {
                    result = TranslationManager.Instance.GetStringResource("BlacklistedLicense");
                }

                return result;
            }
        }

        public uint Weight
        {
            get { return this.licenseKey.Weight; }
        }

        /// <summary>
        /// A null model counts as lower, so the first candidate in a search always wins; equal
        /// weights return false, since the comparison is strictly greater.
        /// </summary>
        public bool IsHigherLicenseThan(LicenseModel model)
        {
            if (model == null)
            {
                return true;
            }
            {
                return this.Weight > model.Weight;
            }
        }

        public void UpdateActivationStatus()
        {
            // Any failure inside ValidateActivation, network or parsing, yields Deactivated.
            this.CurrentActivationStatus = LicenseManager.ValidateActivation(this.SerialNumber) ? ActivationStatus.Activated : ActivationStatus.Deactivated;
        }

        public void UpdateBlacklistedStatus()
        {
            // Only the service's exact blacklist response yields Blacklisted; connection errors
            // yield NotBlacklisted.
            this.CurrentBlacklistedStatus = LicenseManager.IsBlacklisted(this.SerialNumber) ? BlacklistedStatus.Blacklisted : BlacklistedStatus.NotBlacklisted;
        }
    }
}
