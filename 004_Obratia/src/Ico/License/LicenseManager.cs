/*
 * Activates, validates, blacklist-checks, buys and installs license serial numbers by combining a
 * remote eWeb licensing client with the license store held by ControlInterfaceManager. AddLicense
 * is the central path. It first checks upgrade keys against an older license found by
 * GetOGLicense, then activates or blacklist-checks the serial, then removes competing product
 * licenses, and last hands the serial to the store. RemoveLicense clears the whole store and
 * re-adds every remaining license, so the store is rebuilt rather than edited in place. Separate
 * helpers persist enabled and disabled serial lists with BinaryFormatter, limited by
 * LicenseListBinder to string collections, and store links are chosen by the product level of the
 * current product license.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Microsoft.Win32;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.License
{
    class LicenseManager
    {
        /// <summary>
        /// Outcomes of ActivateSerialNumber; failure_inet_connection is the case that makes
        /// AddLicense fall back to manual activation instead of failing.
        /// </summary>
        public enum ActivateSerialNumberResponse
        {
            success,
            failure_general,
            failure_inet_connection,
        }

        /// <summary>
        /// Used both as a folder name in PathToLicenseFile and as the product name sent with manual
        /// activation.
        /// </summary>
        const string productName = "Episode";
        private const string PreferencePath = @"SOFTWARE\Obratia\Episode";
        private const string PrefsKeySerialNumber = "serialnumber";

        // Activation ID. This can be viewed in the Fulfillment section of eStore web admin.
        private const string ActivationID = "ACTIVATION_ID_PLACEHOLDER";
        /// <summary>
        /// Picked instead of ActivationID whenever the parsed LicenseKey reports IsEngine; every
        /// eWeb call that needs an activation ID repeats that choice.
        /// </summary>
        private const string EngineActivationID = "ENGINE_ACTIVATION_ID_PLACEHOLDER";

        // Publisher ID. This can be viewed in the Publishers section of eStore web admin.
        // Please note that production eStore admin needs to be used, not the sandbox.
        private const string PublisherID = "PUBLISHER_ID_PLACEHOLDER";

        // eStore ID for main app buy now link
        private static readonly Dictionary<ProductLevel, string> WebStoreIDs = new Dictionary<ProductLevel, string>();

        // eStore ID for main app preview version
        private static readonly Dictionary<ProductLevel, string> PreviewWebStoreIDs = new Dictionary<ProductLevel, string>();

        //errMsg: [out] is not null if an error has occured.
        public static LicenseManager.ActivateSerialNumberResponse ActivateSerialNumber(string serialNumber, out string errMsg)
        {
            // Set to null up front so a successful call leaves errMsg null; only the catch block
            // fills it.
            errMsg = null;

            Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();

            try
            {
                //If this is an engine, need to use the engine activation ID
                LicenseKey lk = new LicenseKey(serialNumber);
                // Engine keys and other keys are activated under different activation IDs.
                string activationID = lk.IsEngine ? EngineActivationID : ActivationID;
                // Sends the parsed lk.SerialNumber, while the manual activation, deactivation and
                // validation calls send the raw serialNumber string; it passes AskToConnect.FALSE,
                // where ConfirmSerialNumber passes TRUE.
                eWeb.ActivateSerialNumber(PublisherID, activationID, lk.SerialNumber, Obratia.Soa.License.eSellerate.AskToConnect.FALSE);
            }

            catch (System.Exception e)
            {
                // Any exception lands here, including one thrown while parsing the key, so a
                // malformed serial reports failure_general with the parser's message.
                errMsg = e.Message;

                // The connection failure is recognised only by this exact message text; any other
                // wording falls through to failure_general.
                if (e.Message == "Server connection failure.")
                {
                    return ActivateSerialNumberResponse.failure_inet_connection;
                }

                return ActivateSerialNumberResponse.failure_general;
            }

            // Reached only when both parsing the key and the activation call returned without
            // throwing.
            return ActivateSerialNumberResponse.success;
        }

        public static void ManualActivateSerialNumber(string serialNumber)
        {
            Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();

            try
            {
                // If this is an engine, need to use the engine activation ID
                LicenseKey lk = new LicenseKey(serialNumber);
                string activationId = lk.IsEngine ? EngineActivationID : ActivationID;
                // The last argument is an empty string and the product name comes from
                // productName.
                eWeb.ManualActivateSerialNumber(PublisherID, activationId, serialNumber, productName, "");
            }
            catch (Exception e)
            {
                // Wraps every failure, including a malformed key, in LicenseManagerException with
                // the serial and original message, and keeps the original as the inner exception.
                throw new LicenseManagerException(string.Format("Manual Activate Serial Number Error: {0} - {1}", serialNumber, e.Message), e);
            }
        }

        public static void DeactivateSerialNumber(string serialNumber)
        {
            Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();

            try
            {
                //If this is an engine, need to use the engine activation ID
                LicenseKey lk = new LicenseKey(serialNumber);
                string activationID = lk.IsEngine ? EngineActivationID : ActivationID;
                // The activation ID must match the one used for activation, so the same IsEngine
                // choice is made here.
                eWeb.DeactivateSerialNumber(PublisherID, activationID, serialNumber, Obratia.Soa.License.eSellerate.AskToConnect.FALSE);
            }

            catch (System.Exception e)
            {
                // Thrown before the caller goes on, so RemoveLicense leaves the store untouched
                // when deactivation fails.
                throw new LicenseManagerException(String.Format("Error Deactivating serial number {0} - {1}", serialNumber, e.Message), e);
            }
        }

        /// <summary>
        /// Returns the integer from the static eWeb.ValidateSerialNumber; IsTrialLicenseExpired
        /// compares it with eWeb.Today() as an expiration value. Unlike the other methods,
        /// exceptions here are not wrapped.
        /// </summary>
        public static int ValidateSerialNumber(string serialNumber)
        {
            LicenseKey lk = new LicenseKey(serialNumber);
            return Obratia.Soa.License.eSellerate.eWeb.ValidateSerialNumber(lk.SerialNumber, string.Empty, string.Empty, lk.PublisherKey);
        }

        /// <summary>
        /// Validate an activation.  No exceptions are thrown but true or false returned
        /// </summary>
        public static bool ValidateActivation(string serialNumber)
        {
            // Starts true and is cleared only in the catch, so any exception, a malformed key or a
            // network error alike, counts as not activated.
            bool result = true;
            Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();

            try
            {
                //If this is an engine, need to use the engine activation ID
                LicenseKey lk = new LicenseKey(serialNumber);
                string activationID = lk.IsEngine ? EngineActivationID : ActivationID;
                eWeb.ValidateActivation(PublisherID, activationID, serialNumber); 
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }

        public static bool IsBlacklisted(string serialNumber)
        {
            // Starts true; both a successful confirmation and any exception other than the
            // blacklist one clear it.
            bool result = true;
            Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();

            try
            {
                eWeb.ConfirmSerialNumber(PublisherID, serialNumber, Obratia.Soa.License.eSellerate.AskToConnect.FALSE);
                // Confirmation returned without error, so the serial is not blacklisted.
                result = false;
            }
            catch (System.Exception e)
            {
                // only the blacklisted message means the serial number is blacklisted
                if (e.Message != @"The serial number has been blacklisted.")
                {
                    // Connection errors and every other failure report not blacklisted; only the
                    // exact blacklist message keeps true.
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Opens a purchase through the store ID for the current product level and collects the
        /// serial number of each resulting order item; the returned handle is used for both the
        /// order count and the per-item lookups.
        /// </summary>
        public static List<string> Purchase()
        {
            List<string> serialNumbers = new List<string>();
            Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();
            string country = string.Empty;
            // Falls back to the Demo store entry when no current product license is found.
            string webStoreID = LicenseManager.GetCurrentEStore();

            try
            {
                IntPtr handle = eWeb.Purchase(webStoreID, string.Empty, country, string.Empty, string.Empty,
                    string.Empty, string.Empty, LicenseManager.ActivationID, string.Empty);
                int orderCount = eWeb.GetOrderCount(handle);
                for (int i = 0; i < orderCount; ++i)
                {
                    // Items are read by index from 0 to orderCount - 1; an order count of zero
                    // returns an empty list.
                    string serialNumber = eWeb.GetOrderItemAttribute(handle, i, Obratia.Soa.License.eSellerate.eWeb.SerialNumber);
                    string skuRefNum = eWeb.GetOrderItemAttribute(handle, i, Obratia.Soa.License.eSellerate.eWeb.SkuRefNum);

                    // The SKU reference is only written to the console and is not returned.
                    System.Console.WriteLine("SkuRefNum: " + skuRefNum);

                    serialNumbers.Add(serialNumber);
                }

            }
            catch (System.Exception e)
            {
                serialNumbers.Clear();
                // Any failure while purchasing or reading items ends in one
                // LicenseManagerException prefixed "eSellerate:".
                throw new LicenseManagerException(string.Format("eSellerate: {0}", e.Message), e);
            }

            return serialNumbers;
        }

        /// <summary>
        /// Used when the license must be activated; overwriteHigherLicense lets a lower product
        /// license replace a higher one already installed.
        /// </summary>
        public static void AddLicenseCheckActivation(string serial, bool overwriteHigherLicense)
        {
            LicenseManager.AddLicense(serial, ValidationType.activation, overwriteHigherLicense);
        }

        /// <summary>
        /// Used by RemoveLicense when re-adding surviving licenses: it checks only blacklisting,
        /// never activates, and never overwrites a higher product license.
        /// </summary>
        public static void AddLicenseCheckBacklisted(string serial)
        {
            LicenseManager.AddLicense(serial, ValidationType.blacklist, false);
        }

        /// <summary>
        /// Runs in three phases, each able to throw LicenseManagerException: upgrade-key
        /// validation, activation or blacklist check, then product replacement and store insertion.
        /// Nothing reaches the store unless all checks pass.
        /// </summary>
        private static void AddLicense(string serial, ValidationType validationType, bool overwriteHigherLicense)
        {
            LicenseModel license = new LicenseModel(serial);

            LicenseManagerException exception = null;

            switch (validationType)
            {
              case ValidationType.activation:

                // For levels other than SixUpgrade and SixProUpgrade the upgrade check returns
                // true, so ordinary keys always pass this phase.
                if (!LicenseManager.ValidateActivationUpgradeFrom5(license))
                {
                  exception = new LicenseManagerException("A valid activated Episode 5 license was not found on the system. To use upgrade license keys (prefix PU6), please install Episode 5 and activate the correct license.");
                }
                break;

              case ValidationType.blacklist:

                if (!LicenseManager.ValidateBlacklistedUpgradeFrom5(license))
                {
                  exception = new LicenseManagerException("A valid non blacklisted Episode 5 license was not found on the system. To use upgrade license keys (prefix PU6), please install Episode 5 and activate the correct license.");
                }
                break;
            }

            // Thrown before any activation, so a rejected upgrade key is never activated remotely.
            if (exception != null)
            {
              throw exception;
            }

            switch (validationType)
            {
              case ValidationType.activation:

                // An already activated serial skips the network activation entirely.
                if (!LicenseManager.ValidateActivation(license.SerialNumber))
                {
                  string errMsg    = null;
                  var    activation = LicenseManager.ActivateSerialNumber(license.SerialNumber, out errMsg);

                  if (activation == LicenseManager.ActivateSerialNumberResponse.success)
                  {
                    // Activation that reports success is checked again, and the license is refused
                    // if validation still fails.
                    if (!LicenseManager.ValidateActivation(license.SerialNumber))
                    {
                      exception = new LicenseManagerException("Activation not valid");
                    }
                  }
                  else if (activation == LicenseManager.ActivateSerialNumberResponse.failure_inet_connection)
                  {
                    // On a connection failure the manual path is tried; if it does not throw,
                    // exception stays null and the license is added without another validation.
                    LicenseManager.ManualActivateSerialNumber(license.SerialNumber);
                  }
                  else
                  {
                    exception = new LicenseManagerException("Activation not valid");
                  }
                }
                break;

              case ValidationType.blacklist:
                if (LicenseManager.IsBlacklisted(license.SerialNumber))
                {
                  exception = new LicenseManagerException("License is blacklisted");
                }
                break;
            }

            if (exception != null)
            {
                throw exception;
            }

            // A new product license displaces the installed one. Example: installed weight 5, new
            // weight 3, overwrite false → throws; overwrite true → the weight 5 license is
            // removed. With equal weights IsHigherLicenseThan is false, so the installed one is
            // removed.
            if (license.IsProduct)
            {
                // This list holds at most one product license, the highest non-blacklisted one, so
                // at most one product license is compared here.
                List<LicenseModel> lics = LicenseManager.GetNonBlacklistedBreakoutLicenses();

                foreach (LicenseModel lm in lics)
                {
                    if (lm.IsProduct)
                    {
                        if (lm.IsHigherLicenseThan(license) && !overwriteHigherLicense)
                        {
                            throw new LicenseManagerException("A higher product license is already activated on the system. License not added.");
                        }
                        else
                        {
                            // Removal without deactivation clears the store and re-adds the other
                            // licenses through AddLicenseCheckBacklisted, which re-enters
                            // AddLicense.
                            LicenseManager.RemoveLicense(lm.SerialNumber, false);
                        }
                    }
                }
            }

            string errString = null;
            // Final step; the store reports problems through errString instead of throwing, so a
            // non-empty string becomes an exception.
            Obratia.Ico.DataModel.ControlInterfaceManager.Instance.AddLicense(license.SerialNumber, out errString);

            if (!string.IsNullOrEmpty(errString))
            {
                throw new LicenseManagerException("Could not add license to: " + errString);
            }
        }

        /// <summary>
        /// Takes a snapshot of licenses first, because ClearLicenses empties the store. The store
        /// is then rebuilt from that snapshot minus serial, so blacklisted and lower product
        /// licenses absent from the snapshot are also dropped.
        /// </summary>
        public static void RemoveLicense(string serial, bool deactivate)
        {
            var licenses = LicenseManager.GetNonBlacklistedBreakoutLicenses();

            if (deactivate)
            {
                // Deactivation comes before clearing; if it throws, the store keeps all of its
                // licenses.
                DeactivateSerialNumber(serial);
            }

            string errors;
            ControlInterfaceManager.Instance.ClearLicenses(out errors);

            // Any value other than an empty string is treated as a failure here.
            if (errors != string.Empty)
            {
                throw new LicenseManagerException(string.Format("Could not remove license from the system: {0}", errors));
            }

            foreach (var license in licenses)
            {
                string otherSerial = license.SerialNumber;

                if (serial != otherSerial)
                {
                    // Each re-add goes through AddLicense's blacklist path; if one throws, for
                    // example an upgrade key whose older license is gone, the licenses after it
                    // are not re-added.
                    LicenseManager.AddLicenseCheckBacklisted(otherSerial);
                }
            }
        }

        /// <summary>
        /// Uses the current non-blacklisted licenses from the store as the candidate list.
        /// </summary>
        public static LicenseModel GetCurrentProductLicense()
        {
            return LicenseManager.GetCurrentProductLicense(LicenseManager.GetNonBlacklistedBreakoutLicenses());
        }

        /// <summary>
        /// Picks the highest-weight product license in whitelist. If there is none or it is Demo,
        /// the older license from GetOGLicense is used instead, but only when it is both not
        /// blacklisted and activated; otherwise the result may be null or the Demo license.
        /// </summary>
        public static LicenseModel GetCurrentProductLicense(List<LicenseModel> whitelist)
        {
            LicenseModel highestLicense = null;

            //look at the non-blacklisted licenses to get the highest one
            List<LicenseModel> productLicenses =
                whitelist.Where(lm => lm.IsProduct).ToList();

            if (productLicenses != null && productLicenses.Count > 0)
            {
                // OrderByDescending is a stable sort, so among equal weights the earliest license
                // in whitelist wins.
                highestLicense =
                        (productLicenses.OrderByDescending(lm => lm.Weight).ToList()).FirstOrDefault();
            }

            // if we don't have a license or its a demo, look inside license file... this is for OG license, which we can't get by other means
            if (highestLicense == null || (highestLicense != null && highestLicense.ProductLevel == ProductLevel.Demo))
            {
                var og = LicenseManager.GetOGLicense();

                // make sure its not blacklisted
                if (og != null)
                {
                    // Both updates query the remote service; a failed query marks the license as
                    // not activated, so it is not chosen.
                    og.UpdateBlacklistedStatus();
                    og.UpdateActivationStatus();

                    if (og.CurrentBlacklistedStatus == LicenseModel.BlacklistedStatus.NotBlacklisted
                        && og.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated)
                    {
                        highestLicense = og;
                    }
                }
            }

            return highestLicense;
        }

        /// <summary>
        /// 这个不会处理blacklisted license， refer to GetNonBlacklistedBreakoutLicenses
        /// </summary>
        /// <returns></returns>
        public static List<LicenseModel> GetAllBreakoutLicenses()
        {
            // Returns the highest-weight product license plus every option license, with
            // blacklisted ones included. Each serial gets both statuses refreshed, so each costs
            // two remote calls. Example with product weights 3, 7, 5 in order: 3 is added, 7
            // replaces it, 5 is skipped.
            string errString;
            var licenses = Obratia.Ico.DataModel.ControlInterfaceManager.Instance.GetLicenses(out errString);

            if (!string.IsNullOrEmpty(errString))
            {
                throw new Exception("Licenses cannot be accessed:" + errString);
            }

            List<LicenseModel> productLicenses = new List<LicenseModel>();
            LicenseModel highestProductLic = null;

            foreach (var serialNumber in licenses)
            {
                LicenseModel license = new LicenseModel(serialNumber);
                license.UpdateActivationStatus();
                license.UpdateBlacklistedStatus();

                if (license.IsProduct)
                {
                    // IsHigherLicenseThan(null) is true, so the first product license seen is
                    // always taken.
                    if (license.IsHigherLicenseThan(highestProductLic))
                    {
                        // LicenseModel does not override Equals, so Contains and Remove match by
                        // reference to the earlier chosen instance.
                        if (productLicenses.Contains(highestProductLic))
                        {
                            productLicenses.Remove(highestProductLic);
                        }

                        if (!productLicenses.Contains(license))
                        {
                            productLicenses.Add(license);
                        }

                        highestProductLic = license;
                    }
                }
                else if (license.IsOption)
                {
                    productLicenses.Add(license);
                }
            }

            return productLicenses;
        }

        /// <summary>
        /// Like GetAllBreakoutLicenses but skips blacklisted serials, and it refreshes only
        /// blacklist status, so CurrentActivationStatus stays Unknown on the results. The result
        /// has at most one product license, listed first, followed by the options in store order.
        /// </summary>
        public static List<LicenseModel> GetNonBlacklistedBreakoutLicenses()
        {
            string errString;
            var licenses = ControlInterfaceManager.Instance.GetLicenses(out errString);

            if (errString != string.Empty)
            {
                throw new Exception("Licenses cannot be accessed:" + errString);
            }

            LicenseModel highestProductLic = null;
            List<LicenseModel> optionLicenses = new List<LicenseModel>();

            foreach (var serialNumber in licenses)
            {
                LicenseModel license = new LicenseModel(serialNumber);
                license.UpdateBlacklistedStatus();

                if (license.CurrentBlacklistedStatus == LicenseModel.BlacklistedStatus.NotBlacklisted)
                {
                    if (license.IsProduct)
                    {
                        // A later license with equal weight does not replace the earlier one,
                        // because the comparison is strictly greater.
                        if (license.IsHigherLicenseThan(highestProductLic))
                        {
                            highestProductLic = license;
                        }
                    }
                    else if (license.IsOption)
                    {
                        optionLicenses.Add(license);
                    }
                }
            }

            {
                List<LicenseModel> result = new List<LicenseModel>();

                if (highestProductLic != null)
                {
                    result.Add(highestProductLic);
                }

                foreach (LicenseModel license in optionLicenses)
                {
                    result.Add(license);
                }

                return result;
            }
        }

        /// <summary>
        ///   Checks if the required licenses are present.
        /// </summary>
        /// <remarks>
        ///   Use this method to check license before attempting to work with transcode related features.
        /// </remarks>
        public static bool HasAllLicenses()
        {
            // Only the highest non-blacklisted product license is examined, so an engine license
            // is not counted when a higher non-engine product license is installed.
            List<LicenseModel> licenses = GetNonBlacklistedBreakoutLicenses();

            bool hasProductLicense = false;
            bool hasAudioOption = false;
            bool hasX264Option = false;

            foreach (var license in licenses)
            {
                if (license.IsProduct && license.IsEngine)
                {
                    hasProductLicense = true;
                }
                else if (license.IsOption && license.ProductLevel == ProductLevel.ProAudio)
                {
                    hasAudioOption = true;
                }
                else if (license.IsOption && license.ProductLevel == ProductLevel.X264)
                {
                    hasX264Option = true;
                }
            }

            // All three are required: an engine product license, a ProAudio option and an X264
            // option.
            return hasProductLicense
                && hasAudioOption
                && hasX264Option;
        }

        /// <summary>
        /// Returns an empty list when the disabled-licenses file is missing or unreadable. If the
        /// content is not a string list, the as-cast yields null, the foreach throws, and the empty
        /// catch returns whatever was collected, which is nothing.
        /// </summary>
        public static List<LicenseModel> GetAllDisabledLicenses()
        {
            List<LicenseModel> licenses = new List<LicenseModel>();

            if (File.Exists(FileManager.Instance.DisabledLicensesPath))
            {
                Stream fs = File.Open(FileManager.Instance.DisabledLicensesPath, FileMode.Open);
                BinaryFormatter bf = new BinaryFormatter();
                // The binder rejects any serialized type other than string collections before it
                // is created.
                bf.Binder = new LicenseListBinder();

                try
                {
                    List<string> serials = bf.Deserialize(fs) as List<string>;

                    foreach (var serial in serials)
                    {
                        licenses.Add(new LicenseModel(serial));
                    }
                }
                catch
                {
                }
                finally
                {
                    fs.Close();
                }
            }

            return licenses;
        }

        /// <summary>
        /// Non-trial licenses return false without any remote call. For trials the value from
        /// ValidateSerialNumber is compared with eWeb.Today(). Example: today 100 and expiration
        /// 100 → not expired; today 101 → expired.
        /// </summary>
        public static bool IsTrialLicenseExpired(LicenseModel license)
        {
            bool result = false;

            try
            {
                if (license.IsTrial)
                {
                    int expirationDate = LicenseManager.ValidateSerialNumber(license.SerialNumber);

                    Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();

                    int today = Obratia.Soa.License.eSellerate.eWeb.Today();

                    if (today > expirationDate)
                    {
                        result = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                // Errors from validation are wrapped with the serial so callers get one exception
                // type.
                throw new LicenseManagerException(String.Format("Error determining if license {0} has expired. {1}", license.SerialNumber, e.Message), e);
            }

            return result;
        }

        public static void AddDisabledLicense(LicenseModel license)
        {
            // OpenOrCreate lets the first call create the file; deserializing the new empty file
            // fails and is ignored, so the list starts empty.
            Stream fs = File.Open(FileManager.Instance.DisabledLicensesPath, FileMode.OpenOrCreate);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new LicenseListBinder();

            try
            {
                List<string> serials = new List<string>();

                try
                {
                    serials = (List<string>)bf.Deserialize(fs);
                }
                catch
                {

                }

                // Keeps each serial at most once in the stored list.
                if (!serials.Contains(license.SerialNumber))
                {
                    serials.Add(license.SerialNumber);
                }

                // Rewinds and truncates before writing, so bytes from the earlier, longer content
                // cannot remain after the new list.
                fs.Position = 0;
                fs.SetLength(0);
                bf.Serialize(fs, serials);
            }
            catch
            {

            }
            finally
            {
                fs.Close();
            }
        }

        /// <summary>
        /// Reads the list, closes the file, removes the serial, then reopens the file and writes
        /// the list back. A serial not in the list is ignored, and the method does nothing when the
        /// file is missing.
        /// </summary>
        public static void RemoveDisabledLicense(LicenseModel license)
        {
            if (File.Exists(FileManager.Instance.DisabledLicensesPath))
            {
                Stream fs = File.Open(FileManager.Instance.DisabledLicensesPath, FileMode.Open);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new LicenseListBinder();

                List<string> serials = new List<string>();

                try
                {
                    // If reading fails, the empty list from above is written back.
                    serials = (List<string>)bf.Deserialize(fs);
                }
                catch
                {

                }
                finally
                {
                    fs.Close();
                }

                serials.Remove(license.SerialNumber);

                Stream fs2 = File.Open(FileManager.Instance.DisabledLicensesPath, FileMode.Open);
                BinaryFormatter bf2 = new BinaryFormatter();

                try
                {
                    bf2.Serialize(fs2, serials);
                }
                catch
                {
                }
                finally
                {
                    fs2.Close();
                }
            }

        }

        public static void SerializeEnabledLicenses(IEnumerable<string> licenses)
        {
            // The enabled and disabled lists go to different files from FileManager, written
            // through the same helper.
            SerializeLicenses(licenses, FileManager.Instance.EnabledLicensesPath);
        }

        public static void SerializeDisabledLicenses(IEnumerable<string> licenses)
        {
            SerializeLicenses(licenses, FileManager.Instance.DisabledLicensesPath);
        }

        public static IEnumerable<string> DeserializeEnabledLicenses()
        {
            return DeserializeLicenses(FileManager.Instance.EnabledLicensesPath);
        }

        public static IEnumerable<string> DeserializeDisabledLicenses()
        {
            return DeserializeLicenses(FileManager.Instance.DisabledLicensesPath);
        }

        private static void SerializeLicenses(IEnumerable<string> licenses, string path)
        {
            // Null is rejected, while an empty sequence is written as an empty collection.
            if (licenses == null)
            {
                throw new LicenseManagerException("licenses is null");
            }

            BinaryFormatter bf = new BinaryFormatter();

            // FileMode.Create truncates any existing file, so the whole list is replaced.
            using (FileStream fs = File.Open(path, FileMode.Create))
            {
                bf.Serialize(fs, licenses);
            }
        }

        private static IEnumerable<string> DeserializeLicenses(string path)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new LicenseListBinder();
            IEnumerable<string> licenses = null;

            // OpenOrCreate makes a missing file into an empty one, and an empty file returns null,
            // so callers must handle null. A file with a disallowed type makes the binder throw
            // out of this method.
            using (FileStream fs = File.Open(path, FileMode.OpenOrCreate))
            {
                if (fs.Length > 0)
                {
                    licenses = bf.Deserialize(fs) as IEnumerable<string>;
                }
            }

            return licenses;
        }

        static LicenseManager()
        {
            // GetCurrentEStore and GetCurrentPreviewStore index these tables directly, so a
            // ProductLevel without an entry here throws KeyNotFoundException.
            LicenseManager.WebStoreIDs.Add(ProductLevel.Demo, "WEBSTORE_ID_DEMO_PLACEHOLDER");
            LicenseManager.WebStoreIDs.Add(ProductLevel.FiveStandard, "WEBSTORE_ID_FIVE_STANDARD_PLACEHOLDER");
            LicenseManager.WebStoreIDs.Add(ProductLevel.FivePro, "WEBSTORE_ID_FIVE_PRO_PLACEHOLDER");
            LicenseManager.WebStoreIDs.Add(ProductLevel.Six, "WEBSTORE_ID_SIX_PLACEHOLDER");
            LicenseManager.WebStoreIDs.Add(ProductLevel.SixPro, "WEBSTORE_ID_SIX_PRO_PLACEHOLDER");
            LicenseManager.WebStoreIDs.Add(ProductLevel.SixEngine, "WEBSTORE_ID_SIX_ENGINE_PLACEHOLDER");
            LicenseManager.WebStoreIDs.Add(ProductLevel.SixUpgrade, "WEBSTORE_ID_SIX_PLACEHOLDER");
            LicenseManager.WebStoreIDs.Add(ProductLevel.SixProUpgrade, "WEBSTORE_ID_SIX_PRO_PLACEHOLDER");

            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.Demo, @"PREVIEW_STORE_ID_PLACEHOLDER "); // trailing space for some crazy reason, works fine
            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.FiveStandard, @"PREVIEW_STORE_ID_FIVE_STANDARD_PLACEHOLDER ");
            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.FivePro, @"PREVIEW_STORE_ID_PLACEHOLDER ");
            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.Six, @"PREVIEW_STORE_ID_PLACEHOLDER ");
            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.SixPro, @"PREVIEW_STORE_ID_PLACEHOLDER ");
            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.SixEngine, @"PREVIEW_STORE_ID_PLACEHOLDER ");
            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.SixUpgrade, @"PREVIEW_STORE_ID_PLACEHOLDER ");
            LicenseManager.PreviewWebStoreIDs.Add(ProductLevel.SixProUpgrade, @"PREVIEW_STORE_ID_PLACEHOLDER ");
        }

        public static string GetCurrentEStore()
        {
            // Every call re-reads the store and may query the remote service, through
            // GetCurrentProductLicense.
            LicenseModel currentLicense = LicenseManager.GetCurrentProductLicense();
            ProductLevel productLevel = ProductLevel.Demo;

            if (currentLicense != null)
            {
                productLevel = currentLicense.ProductLevel;
            }

            return LicenseManager.WebStoreIDs[productLevel];
        }

        public static string GetCurrentPreviewStore()
        {
            LicenseModel currentLicense = LicenseManager.GetCurrentProductLicense();
            ProductLevel productLevel = ProductLevel.Demo;

            if (currentLicense != null)
            {
                productLevel = currentLicense.ProductLevel;
            }

            return LicenseManager.PreviewWebStoreIDs[productLevel];
        }

        /// <summary>
        /// Looks for the older license in this order: the License file under CommonApplicationData,
        /// the same file built by string concatenation, and then the serialnumber registry value
        /// under PreferencePath in HKLM. Returns null when none of them yields a serial.
        /// </summary>
        private static LicenseModel GetOGLicense()
        {
            string filepath = LicenseManager.PathToLicenseFile("License");
            string filepath2 = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obratia\" + "Episode" + @"\License";
            if (!File.Exists(filepath))
            {
                if (!File.Exists(filepath2))
                {
                    //this looks like an old audio+ install so we should look in the registry
                    RegistryKey prefs = Registry.LocalMachine.OpenSubKey(PreferencePath);
                    if (prefs != null)
                    {
                        // The default of string.Empty covers a missing value; an empty value is
                        // treated the same as a missing one.
                        string serialNumber = (string)prefs.GetValue(PrefsKeySerialNumber, string.Empty);
                        if (!serialNumber.Equals(string.Empty))
                        {
                            LicenseModel license = new LicenseModel(serialNumber);
                            return license;
                        }
                    }
                    return null;
                }

                // The whole file text is handed to LicenseModel as the key.
                LicenseModel lm2 = new LicenseModel(File.ReadAllText(filepath2));
                return lm2;
            }

            LicenseModel lm = new LicenseModel(File.ReadAllText(filepath));
            return lm;
        }

        private static string PathToLicenseFile(string file)
        {
            string licensePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            licensePath = System.IO.Path.Combine(licensePath, "Obratia");
            licensePath = System.IO.Path.Combine(licensePath, productName);
            return System.IO.Path.Combine(licensePath, file);
        }

        public static bool ValidateBlacklistedUpgradeFrom5(LicenseModel model)
        {
            return LicenseManager.ValidateUpgradeFrom5(model, ValidationType.blacklist);
        }

        public static bool ValidateActivationUpgradeFrom5(LicenseModel model)
        {
            return LicenseManager.ValidateUpgradeFrom5(model, ValidationType.activation);
        }

        /// <summary>
        /// Only the two upgrade levels are checked, and every other level returns true. SixUpgrade
        /// needs an older FiveStandard or FivePro license, and SixProUpgrade needs FivePro.
        /// validationType decides whether the older license must be activated or only not
        /// blacklisted; with no older license found the result is false.
        /// </summary>
        private static bool ValidateUpgradeFrom5(LicenseModel model, ValidationType validationType)
        {
            bool result = true;

            if (model.ProductLevel == ProductLevel.SixUpgrade) // potentially invalid upgrade
            {
                result = false;

                LicenseModel og = LicenseManager.GetOGLicense();

                if (og != null)
                {
                    bool ogValid = false;

                    switch (validationType)
                    {
                        case ValidationType.activation:
                            // Only the status named by validationType is refreshed, so the other
                            // remote query is skipped.
                            og.UpdateActivationStatus();
                            ogValid = og.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated;
                            break;

                        case ValidationType.blacklist:
                            og.UpdateBlacklistedStatus();
                            ogValid = og.CurrentBlacklistedStatus == LicenseModel.BlacklistedStatus.NotBlacklisted;
                            break;
                    }

                    if (ogValid && (og.ProductLevel == ProductLevel.FiveStandard
                        || og.ProductLevel == ProductLevel.FivePro))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            else if (model.ProductLevel == ProductLevel.SixProUpgrade) // potentially invalid upgrade
            {
                result = false;

                LicenseModel og = LicenseManager.GetOGLicense();

                if (og != null)
                {
                    bool ogValid = false;

                    switch (validationType)
                    {
                        case ValidationType.activation:
                            og.UpdateActivationStatus();
                            ogValid = og.CurrentActivationStatus == LicenseModel.ActivationStatus.Activated;
                            break;

                        case ValidationType.blacklist:
                            og.UpdateBlacklistedStatus();
                            ogValid = og.CurrentBlacklistedStatus == LicenseModel.BlacklistedStatus.NotBlacklisted;
                            break;
                    }

                    // A FiveStandard license is not enough for the pro upgrade.
                    if (ogValid && og.ProductLevel == ProductLevel.FivePro)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses between the blacklist-only and the activation checks in AddLicense and
        /// ValidateUpgradeFrom5.
        /// </summary>
        private enum ValidationType
        {
            blacklist,
            activation
        }

        /// <summary>
        /// Confirms the serial number with eSellerate, showing a message if there's an error
        /// </summary>
        public static bool ConfirmSerialNumber(string serialNumber)
        {
            Obratia.Soa.License.eSellerate.eWeb eWeb = new Obratia.Soa.License.eSellerate.eWeb();

            try
            {
                // Unlike IsBlacklisted, this call passes AskToConnect.TRUE, and every failure is
                // reported to the user instead of being inspected.
                eWeb.ConfirmSerialNumber(PublisherID, serialNumber, Obratia.Soa.License.eSellerate.AskToConnect.TRUE);
            }
            catch (System.Exception e)
            {
                // Any exception shows a modal message box, so callers must be able to show UI.
                MessageBox.Show(@"Could not confirm license: """ + e.Message +
                    @""" This could indicate that Episode cannot connect to the eSellerate server", "Confirming license error",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restricts deserialization of license lists to string collections.
        /// </summary>
        private sealed class LicenseListBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the assembly-qualified name and returns it only if IsAllowed accepts it. An
            /// unresolvable or disallowed type throws SerializationException, which aborts the
            /// whole Deserialize call.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);

                if (type != null && IsAllowed(type))
                {
                    return type;
                }

                throw new SerializationException("Unexpected type in license file: " + typeName);
            }

            private static bool IsAllowed(Type type)
            {
                if (type == typeof(string) || type == typeof(string[]))
                {
                    return true;
                }

                // Any generic type from System.Collections.Generic passes when all of its type
                // arguments are string: List<string> and Dictionary<string, string> are allowed,
                // List<int> is not.
                if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
                {
                    return type.GetGenericArguments().All(t => t == typeof(string));
                }

                return false;
            }
        }
    }
}
