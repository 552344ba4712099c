using System.Windows.Controls;

namespace SelsaRio.ScenaMax.Control
{
    /// <summary>
    /// Plays a scene's media; the panel only ever stops it.
    /// </summary>
    public partial class MediaPlayControl : UserControl
    {
        public MediaPlayControl()
        {
            InitializeComponent();
        }

        public void Stop()
        {
            mediaElement.Stop();
        }
    }
}
