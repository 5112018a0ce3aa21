namespace Obratia.Soa.Media
{
    /// <summary>
    /// The hh:mm:ss:ff fields of a timecode, held by value.
    /// </summary>
    public struct TimeCodeTime
    {
        public byte Hours { get; set; }

        public byte Minutes { get; set; }

        public byte Seconds { get; set; }

        public byte Frames { get; set; }
    }
}
