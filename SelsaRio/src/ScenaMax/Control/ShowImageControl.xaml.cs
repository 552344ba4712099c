using System.Windows.Controls;

namespace SelsaRio.ScenaMax.Control
{
    /// <summary>
    /// Shows a scene's picture. None is the only type, so the image stays empty.
    /// </summary>
    public partial class ShowImageControl : UserControl
    {
        public enum ImageType { None }

        public ShowImageControl(ImageType type)
        {
            InitializeComponent();
        }
    }
}
