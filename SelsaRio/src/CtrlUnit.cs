using SelsaRio.Interface;
using SelsaRio.ScenaMax;
using System.Collections.Generic;

namespace SelsaRio
{
    /// <summary>
    /// Keeps the panels the main window shows, one of each type, made by CtrlFactory.
    /// </summary>
    static class CtrlUnit
    {
        private static Dictionary<CtrlFactory.CtrlType, IControl> ctrlDictionary = new Dictionary<CtrlFactory.CtrlType, IControl>();

        /// <summary>
        /// Creates the panel on the first call; every later call returns the same one.
        /// </summary>
        public static IControl GetCtrl(CtrlFactory.CtrlType type)
        {
            IControl ctrl;
            if (!ctrlDictionary.TryGetValue(type, out ctrl))
            {
                ctrl = CtrlFactory.CreateCtrl(type);
                ctrlDictionary.Add(type, ctrl);
            }
            return ctrl;
        }

        /// <summary>
        /// Switches the colour scene panel to the mode, as a linked program coming to the front
        /// asks.
        /// </summary>
        public static void SetColorModel(ScenaMaxManager.SceneSelection mode)
        {
            (GetCtrl(CtrlFactory.CtrlType.ScenaMax) as IColorSetting).SetColorMode(mode);
        }
    }
}
