using SelsaRio.Display.Control;
using SelsaRio.Interface;
using SelsaRio.ScenaMax.Control;
using SelsaRio.Setting.Control;

namespace SelsaRio
{
    /// <summary>
    /// Creates the panels of the main window by type.
    /// </summary>
    static class CtrlFactory
    {
        public enum CtrlType
        {
            Display,
            ScenaMax,
            Setting
        }

        /// <summary>
        /// CtrlScenaMax's constructor only builds its controls, so its Init is called here.
        /// </summary>
        public static IControl CreateCtrl(CtrlType type)
        {
            switch (type)
            {
                case CtrlType.Display:
                    return new CtrlDisplaySetting();
                case CtrlType.ScenaMax:
                    var scenaMax = new CtrlScenaMax();
                    scenaMax.Init();
                    return scenaMax;
                default:
                    return new CtrlSetting();
            }
        }
    }
}
