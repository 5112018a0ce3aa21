/*
 * Gives a name to one unsigned selector code, used as a uint as-is.
 */
namespace Obratia.Episode.QuickTime
{
    public enum GestaltSelector : uint
    {
        QuickTime = 1903454573,
    }
}
