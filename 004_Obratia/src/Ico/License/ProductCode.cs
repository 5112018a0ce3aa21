namespace Obratia.Ico.License
{
    /// <summary>
    /// The product code character a serial carries after its prefix; ProductLevelsTable reads it
    /// from each field's ProductCodeAttribute. The original characters are lost: these are
    /// distinct stand-ins, so a prefix and a character name one level.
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
