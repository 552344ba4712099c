using SelsaRio.ScenaMax;

namespace SelsaRio.Interface
{
    /// <summary>
    /// A panel whose colour scene can be switched from outside, as the app links do.
    /// </summary>
    public interface IColorSetting
    {
        void SetColorMode(ScenaMaxManager.SceneSelection mode);
        void DisableColorMode();
    }
}
