namespace Obratia.Ico.License
{
    /// <summary>
    /// The product code character a serial carries after its prefix; ProductLevelsTable reads it
    /// from each field's ProductCodeAttribute and keys each product level by prefix + letter. Each
    /// code has its own letter, so a prefix and a letter name one level.
    /// </summary>
    public enum ProductCode
    {
        [ProductCode("A")]
        ProAudio,

        [ProductCode("S")]
        Standard,

        [ProductCode("P")]
        Pro,

        [ProductCode("E")]
        Engine,

        [ProductCode("T")]
        Trial,

        [ProductCode("X")]
        X264,

        [ProductCode("D")]
        AdvancedAPI
    }
}
