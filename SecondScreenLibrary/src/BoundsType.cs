namespace SecondScreenLibrary
{
    /// <summary>
    /// Layouts the selected windows are moved into. BoundsUtil gives each one's slots.
    /// </summary>
    public enum BoundsType
    {
        None,
        DualHorizontal,
        DualVertical,
        TripleLeft,
        TripleRight
    }
}
