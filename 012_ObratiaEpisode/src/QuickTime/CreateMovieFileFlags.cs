/*
 * Combinable flags that occupy the top four bits of a 32-bit int.
 */
using System;

namespace Obratia.Episode.QuickTime
{
    [Flags]
    public enum CreateMovieFileFlags
    {
        /// <summary>
        /// 0x80000000 overflows int, so unchecked turns it into the sign bit, int.MinValue.
        /// </summary>
        DeleteCurFile = unchecked((int)0x80000000),
        DontCreateMovie = 0x40000000,
        DontOpenFile = 0x20000000,
        DontCreateResFile = 0x10000000,
    };
}
