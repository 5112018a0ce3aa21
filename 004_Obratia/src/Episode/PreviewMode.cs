/*
 * Six named preview modes: import, encode, and four filter-related choices.
 */
namespace Obratia.Episode
{
    public enum PreviewMode
    {
        Import,
        Filter,
        FilterLeft,
        FilterRight,
        FilterOff,
        Encode
    }
}
