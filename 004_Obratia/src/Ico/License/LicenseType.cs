namespace Obratia.Ico.License
{
    /// <summary>
    /// Whether a license level is a product or an option added to a product.
    /// </summary>
    public enum LicenseType
    {
        Product,
        Option
    }
}
