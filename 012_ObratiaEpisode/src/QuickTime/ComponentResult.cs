/*
 * NoError is only an alias for noErr; both equal 0.
 */
namespace Obratia.Episode.QuickTime
{
    public enum ComponentResult
    {
        noErr = 0,
        NoError = noErr,
    }
}
