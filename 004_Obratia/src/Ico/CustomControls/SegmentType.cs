namespace Obratia.Ico.CustomControls
{
    /// <summary>
    /// Where a SegmentedButton sits in its group.
    /// </summary>
    public enum SegmentType
    {
        InsideHorizontal
    }
}
