/*
 * Levels rise from Minimum at 0 to Lossless at 1024, one above Maximum.
 */
namespace Obratia.Episode.QuickTime
{
    public enum CodecQuality
    {
        Lossless = 1024,
        Maximum = 1023,
        High = 768,
        Normal = 512,
        Low = 256,
        Minimum = 0,
    };
}
