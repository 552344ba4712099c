namespace SelsaRio.Component
{
    /// <summary>
    /// Magnifier actions, numbered as Win32Api.MagnifierMode: 0 closes, 1 zooms in, 2 zooms out.
    /// </summary>
    public enum EnumScreenScaleType
    {
        ZoomCenter = 0,
        ZoomIn = 1,
        ZoomOut = 2
    }
}
