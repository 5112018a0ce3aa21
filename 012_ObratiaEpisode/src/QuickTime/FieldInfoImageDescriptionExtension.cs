/*
 * Pairs a frame-fields value with a field-detail value, stored back to back with no padding.
 */
using System.Runtime.InteropServices;

namespace Obratia.Episode.QuickTime
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FieldInfoImageDescriptionExtension
    {
        public QTFrameFields Fields;
        public QTFieldDetail Detail;
    }
}
