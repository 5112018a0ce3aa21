/*
 * Declares the licensable products and add-on options as enum members, each carrying two
 * attributes. One attribute is a publisher key string. The other is license metadata: a display
 * name, whether the entry is a product or an option, a number, and a product name suffix. A second
 * enum, ProductPrefix, groups these levels under prefix strings. Each group maps product codes to
 * the level they stand for, so a prefix and a code together pick one ProductLevel.
 */
namespace Obratia.Ico.License
{
    public enum ProductLevel
    {
        /// <summary>
        /// Several members reuse the same publisher key string, so a key alone does not identify
        /// one member: Demo, FiveStandard, FivePro and SixOld all carry the first key.
        /// </summary>
        [PublisherKey("PUBLISHER-KEY-01")]
        [LicenseMetadata("Demo", LicenseType.Product, 0, ProductNameSuffix = "Demo")]
        Demo,

       [PublisherKey("PUBLISHER-KEY-02")]
       [LicenseMetadata("Pro Audio Option", LicenseType.Option, 0, ProductNameSuffix = "Demo")]
       ProAudio,     

       [PublisherKey("PUBLISHER-KEY-03")]
       [LicenseMetadata("Advanced API Option", LicenseType.Option, 0, ProductNameSuffix = "Demo")]
       AdvancedAPI,

       [PublisherKey("PUBLISHER-KEY-04")]
       [LicenseMetadata("X264 Option", LicenseType.Option, 0, ProductNameSuffix = "Demo")]
       X264,

       [PublisherKey("PUBLISHER-KEY-01")]
       [LicenseMetadata("Episode 5", LicenseType.Product, 0, ProductNameSuffix = "Demo")]
       FiveStandard,

       [PublisherKey("PUBLISHER-KEY-01")]
        [LicenseMetadata("Episode Pro 5", LicenseType.Product, 0, ProductNameSuffix = "Demo")]
       FivePro,

       [PublisherKey("PUBLISHER-KEY-05")]
       [LicenseMetadata("Episode", LicenseType.Product, 0, ProductNameSuffix = "Demo")]
       SixUpgrade,

       [PublisherKey("PUBLISHER-KEY-06")]
       [LicenseMetadata("Episode Pro", LicenseType.Product, 0, ProductNameSuffix = "Demo")]
       SixProUpgrade,

       /// <summary>
       /// This entry and Seven are the only ones with an empty ProductNameSuffix; every other entry
       /// except SevenPro and SevenEngine uses "Demo".
       /// </summary>
       [PublisherKey("PUBLISHER-KEY-07")]
       [LicenseMetadata("Episode Trial", LicenseType.Product, 0, ProductNameSuffix = "")]
       SixTrial,

       [PublisherKey("PUBLISHER-KEY-01")]
       [LicenseMetadata("6.0 Episode", LicenseType.Option, 0, ProductNameSuffix = "Demo")]
       SixOld,

       [PublisherKey("PUBLISHER-KEY-08")] 
       [LicenseMetadata("6.0 Episode Pro", LicenseType.Option, 0, ProductNameSuffix = "Demo")]
       SixProOld,

       [PublisherKey("PUBLISHER-KEY-09")]
       [LicenseMetadata("6.0 Episode Engine", LicenseType.Option, 0, ProductNameSuffix = "Demo")]
       SixEngineOld,

       [PublisherKey("PUBLISHER-KEY-10")]
        [LicenseMetadata("6.5 Episode", LicenseType.Product, 0, ProductNameSuffix = "Demo")]
       Six,

       [PublisherKey("PUBLISHER-KEY-11")]
        [LicenseMetadata("6.5 Episode Pro", LicenseType.Product, 0, ProductNameSuffix = "Demo")]
       SixPro,

       [PublisherKey("PUBLISHER-KEY-12")]
        [LicenseMetadata("6.5 Episode Engine", LicenseType.Product, 0, ProductNameSuffix ="Demo")]
       SixEngine,

       /// <summary>
       /// The three Seven entries are the only ones whose third metadata argument is nonzero (3, 4
       /// and 5); all other entries pass 0.
       /// </summary>
       [PublisherKey("PUBLISHER-KEY-13")]
       [LicenseMetadata("Episode", LicenseType.Product, 3, ProductNameSuffix = "")]
       Seven,

       [PublisherKey("PUBLISHER-KEY-14")]
       [LicenseMetadata("Episode Pro", LicenseType.Product, 4, ProductNameSuffix = "Pro")]
       SevenPro,

       [PublisherKey("PUBLISHER-KEY-15")]
       [LicenseMetadata("Episode Engine", LicenseType.Product, 5, ProductNameSuffix = "Engine")]
       SevenEngine,

    }

    public enum ProductPrefix
    {
        /// <summary>
        /// This member and EpisodeSixOld share the prefix "PE6". Their product codes do not
        /// overlap: ProAudio is here, and Standard, Pro and Engine are there. So the prefix
        /// together with the code still resolves to a single level.
        /// </summary>
        [Prefix("PE6")]
        [ProductMapping(ProductCode.ProAudio, ProductLevel.ProAudio)]
        EpisodeSixOption,

        [Prefix("PE6")]
        [ProductMapping(ProductCode.Standard, ProductLevel.SixOld)]
        [ProductMapping(ProductCode.Pro, ProductLevel.SixProOld)]
        [ProductMapping(ProductCode.Engine, ProductLevel.SixEngineOld)]
        EpisodeSixOld,

        /// <summary>
        /// ProAudio maps to the same ProductLevel.ProAudio here as under the "PE6" prefix, so both
        /// prefixes yield the same option level for that code.
        /// </summary>
        [Prefix("PE65")]
        [ProductMapping(ProductCode.Trial, ProductLevel.SixTrial)]
        [ProductMapping(ProductCode.X264, ProductLevel.X264)]
        [ProductMapping(ProductCode.ProAudio, ProductLevel.ProAudio)]
        [ProductMapping(ProductCode.AdvancedAPI, ProductLevel.AdvancedAPI)]
        [ProductMapping(ProductCode.Standard, ProductLevel.Six)]
        [ProductMapping(ProductCode.Pro, ProductLevel.SixPro)]
        [ProductMapping(ProductCode.Engine, ProductLevel.SixEngine)]
        EpisodeSix,

        [Prefix("PU6")]
        [ProductMapping(ProductCode.Standard, ProductLevel.SixUpgrade)]
        [ProductMapping(ProductCode.Pro, ProductLevel.SixProUpgrade)]
        EpisodeSixUpgrade,

        [Prefix("PWE")]
        [ProductMapping(ProductCode.Standard,ProductLevel.FiveStandard)]
        [ProductMapping(ProductCode.Pro,ProductLevel.FivePro)]
        EpisodeFive,

        /// <summary>
        /// ProductMapping attributes are stacked, one per product code, so each ProductCode value
        /// appears at most once within each prefix group.
        /// </summary>
        [Prefix("PE7")]
        [ProductMapping(ProductCode.Engine, ProductLevel.SevenEngine)]
        [ProductMapping(ProductCode.Standard, ProductLevel.Seven)]
        [ProductMapping(ProductCode.Pro, ProductLevel.SevenPro)]
        EpisodeSeven,

    }
}
