using System;

namespace SelsaRio.Interface
{
    /// <summary>
    /// A panel of the main window. The window selects and unselects it with its tab, passes window
    /// messages to it, and closes it when the window closes.
    /// </summary>
    public interface IControl
    {
        event EventHandler OnControlEvent;
        void Select();
        void Unselect();
        void ReceiveMessage(int msg, IntPtr wParam, IntPtr lParam);
        void Close();
    }
}
