/*
 * Declares a cdecl callback that native movie import and export code can call with a movie handle,
 * message, operation and fixed-point progress, returning an OSErr.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    // MovieProgressProcedure defines callbacks from QuickTime media operations.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate OSErr MovieProgressProcedure(nint movie, MovieProgressMessage message, MovieProgressOperation operation, Fixed progress, int content);

    public enum MovieProgressMessage : short
    {
        /// <summary>
        /// Members take implicit values 0, 1 and 2 in order, so reordering them changes what the
        /// callback receives.
        /// </summary>
        Open,
        UpdatePercent,
        Close
    }

    public enum MovieProgressOperation : short
    {
        ImportMovie = 11,
        ExportMovie = 12
    }
}
