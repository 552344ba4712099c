namespace SelsaRio.Component
{
    /// <summary>
    /// Display projection options, numbered as the Display panel's project buttons pass them.
    /// </summary>
    public enum EnumDisplayViewOption
    {
        Internal = 0,
        Clone = 1,
        Extend = 2,
        OnlyExternal = 3
    }
}
