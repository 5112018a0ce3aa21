/*
 * Names fixed numeric text-encoding codes as an int enum; the values are distinct codes, not
 * combinable flags.
 */
namespace Obratia.Episode.QuickTime
{
    public enum CFStringEncoding
    {
        MacRoman = 0,
        WindowsLatin1 = 1280,
        ISOLatin1 = 513,
        NextStepLatin = 2817,
        ASCII = 1536,
        Unicode = 256,
        UTF8 = 134217984,
        NonLossyASCII = 3071,
    };
}
