/*
 * Event signatures for the licence updater: an error, and blacklisted or expired licences found.
 */
namespace Obratia.Ico.License
{
    public delegate void LicenseUpdaterError(object sender, LicenseUpdaterErrorArgs args);

    public delegate void BlacklistedLicensesFound(object sender, BlacklistedLicensesArgs args);

    public delegate void ExpiredLicensesFound(object sender, ExpiredLicensesArgs args);
}
