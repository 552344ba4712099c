using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace SecondScreenLibrary
{
    /// <summary>
    /// One open top-level window in the list: handle, title, icon, selection and slot number
    /// (0 = not numbered).
    /// </summary>
    public class WindowInfo : INotifyPropertyChanged
    {
        private string windowTitle;
        private BitmapImage img;
        private bool selected;
        /// <summary>
        /// 0 means no slot number; ClearID writes it.
        /// </summary>
        private int id;

        public WindowInfo(IntPtr hwnd, string title)
        {
            Hwnd = hwnd;
            windowTitle = title;
        }

        public IntPtr Hwnd { get; }

        public string WindowTitle
        {
            get
            {
                return windowTitle;
            }
        }

        public BitmapImage bmpImg
        {
            get
            {
                return img;
            }
        }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // The event is raised only on a real change, so bindings writing back the same
                // value cause no further notifications.
                if (selected != value)
                {
                    selected = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Slot number for binding; set through SetID/ClearID.
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
        }

        public int GetID()
        {
            return id;
        }

        public void SetID(int id)
        {
            // Raised even when the value is unchanged.
            this.id = id;
            RaisePropertyChanged(nameof(ID));
        }

        public void ClearID()
        {
            SetID(0);
        }

        public void SetImg(BitmapImage img)
        {
            // Icons are made on the polling thread; a frozen image can be shown by the UI thread.
            if (img != null && !img.IsFrozen && img.CanFreeze)
            {
                img.Freeze();
            }
            this.img = img;
            // The name is passed explicitly, because CallerMemberName here would give "SetImg"
            // instead of the bound property.
            RaisePropertyChanged(nameof(bmpImg));
        }

        public void SetTitle(string title)
        {
            windowTitle = title;
            RaisePropertyChanged(nameof(WindowTitle));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler field is read once; it is null when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
