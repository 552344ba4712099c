using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelsaRio.APPLink.Info
{
    /// <summary>
    /// One linked program in a mode's list. The "AddBtn" placeholder uses the same class with no
    /// icon.
    /// </summary>
    public class LinkInfo : INotifyPropertyChanged
    {
        public LinkInfo(string path)
        {
            Path = path;
            // "AddBtn" is no file, so the placeholder gets no icon, like a program that is gone.
            if (File.Exists(path))
            {
                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                {
                    BitmapSource bitmap = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    bitmap.Freeze();
                    Icon = bitmap;
                }
            }
        }

        public string Path { get; private set; }

        public string FileName { get; set; }

        public ImageSource Icon { get; private set; }

        private int index;
        /// <summary>
        /// One-based position in the list, counting the "AddBtn" placeholder. The list's image and
        /// delete button carry it as their Tag.
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
                RaisePropertyChanged("Index");
            }
        }

        private bool isMouseOver;
        public bool IsMouseOver
        {
            get { return isMouseOver; }
            set
            {
                isMouseOver = value;
                RaisePropertyChanged("IsMouseOver");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
