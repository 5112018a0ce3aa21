namespace Obratia.Outrun.Utilities.Localization
{
    public static class Localizer
    {
        /// <summary>
        /// No string table ships with the product, so a text id stands for its own text.
        /// </summary>
        public static string GetText(string textId)
        {
            return textId;
        }
    }
}
