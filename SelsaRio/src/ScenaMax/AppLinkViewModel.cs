/*
 * Keeps, for each SceneSelection mode, an observable list of linked executables and exposes the
 * list for the current mode. Init must run first: it starts a named pipe client, launches the
 * detector through MsgSender, loads the saved links into ModeLinkDictionary and binds the current
 * mode's list. Adding goes through a file dialog whose FileOk handler checks the path across all
 * modes and saves it through LinkEditUnit; removing deletes the link there and renumbers the list.
 * When the pipe delivers a path equal, ignoring case, to a link's path, the color model switches
 * to that link's mode on the UI thread.
 */
using SelsaRio.APPLink.Info;
using SelsaRio.APPLink.Namedpipe;
using SelsaRio.Message;
using SelsaRio.MultiLanguage;
using SelsaRio.ScenaMax.LinkEditer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using static SelsaRio.ScenaMax.ScenaMaxManager;

namespace SelsaRio.ScenaMax
{

    class AppLinkViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Holds only the AddBtn entry until Init or ChangeMode binds a list from
        /// ModeLinkDictionary.
        /// </summary>
        private ObservableCollection<LinkInfo> linkInfoCollection = new ObservableCollection<LinkInfo>() { new LinkInfo("AddBtn") };
       
        public ObservableCollection<LinkInfo> LinkInfoCollection
        {
            get { return linkInfoCollection; }
            set
            {
                linkInfoCollection = value;
                // Raised so a bound view rereads the whole list when Init or ChangeMode swaps it.
                RaisePropertyChanged("LinkInfoCollection");
            }
        }

        /// <summary>
        /// Seven names: five from language resources, then two literal labels.
        /// </summary>
        private List<string> colorMode = new List<string>() { LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxStandard) 
                                                              ,LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxCinema) 
                                                              ,LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxEyeCare)
                                                              ,LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxGaming)
                                                              ,LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalAdjustment) 
                                                              ,"RTS/RPG"
                                                              ,"FPS"  };
        

        public List<string> ColorMode
        {
            get { return colorMode; }
        }

        public AppLinkViewModel()
        {

        }
        

        /// <summary>
        /// Init must have run, or pipeClient is still null.
        /// </summary>
        public void Close()
        {
            pipeClient.Close();
        }

        /// <summary>
        /// The dictionary lists are bound by reference, so adds and removes through
        /// LinkInfoCollection change the stored list for that mode; currentMode becomes the key for
        /// later saves and deletes.
        /// </summary>
        public void ChangeMode(SceneSelection mode)
        {
            LinkInfoCollection = ModeLinkDictionary[mode];
            currentMode = mode;
        }


        /// <summary>
        /// index is the entry's one-based Index, so the item at position index - 1 is removed,
        /// first from the saved links by mode and file name. Every remaining entry is then
        /// renumbered to position + 1, matching how openFile_FileOk numbers new entries.
        /// </summary>
        public void RemoveAppLink(int index)
        {
            linkEdit.DeleteModeLink(currentMode.ToString(), LinkInfoCollection[index - 1].FileName);
            LinkInfoCollection.RemoveAt(index - 1);
            for (int i = 0; i < LinkInfoCollection.Count; i++)
            {
                LinkInfoCollection[i].Index = i + 1;
            }
        }

        /// <summary>
        /// DereferenceLinks makes a chosen shortcut yield its target path. The link itself is added
        /// in openFile_FileOk; the catch covers only errors in making or showing the dialog.
        /// </summary>
        public void AddAppLink()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "Execution file|*.exe";
                openFileDialog.DereferenceLinks = true;
                openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(openFile_FileOk);
                openFileDialog.ShowDialog();
            }
            catch
            {
                MessageBox.Show("Not a execution file link");
            }
        }

        /// <summary>
        /// Searches every mode, not just the current one, by lower-cased path, so the dialog cannot
        /// link one executable to two modes.
        /// </summary>
        private bool CheckAppExist(string name)
        {
            foreach (var item in ModeLinkDictionary)
            {
                foreach (var linkExe in item.Value)
                {
                    if (linkExe.Path.ToLowerInvariant().Equals(name.ToLowerInvariant()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        NamedPipeClient pipeClient;
        LinkEditUnit linkEdit;
        // 設定Link Info Collection
        Dictionary<SceneSelection, ObservableCollection<LinkInfo>> ModeLinkDictionary = new Dictionary<SceneSelection, ObservableCollection<LinkInfo>>()
        {
            {SceneSelection.STANDARD,new ObservableCollection<LinkInfo>(){ new LinkInfo("AddBtn") }},
            {SceneSelection.RTS,new ObservableCollection<LinkInfo>(){ new LinkInfo("AddBtn") }},
            {SceneSelection.FPS,new ObservableCollection<LinkInfo>(){ new LinkInfo("AddBtn") }},
            {SceneSelection.GAMING,new ObservableCollection<LinkInfo>(){ new LinkInfo("AddBtn") }},
            {SceneSelection.EYECARE,new ObservableCollection<LinkInfo>(){ new LinkInfo("AddBtn") }},
            {SceneSelection.CUSTOM,new ObservableCollection<LinkInfo>(){ new LinkInfo("AddBtn") }},
            {SceneSelection.CINEMA,new ObservableCollection<LinkInfo>(){ new LinkInfo("AddBtn") }},
        };

        /// <summary>
        /// Key used when saving and deleting links; Init and ChangeMode set it.
        /// </summary>
        SceneSelection currentMode = SceneSelection.CUSTOM;

        /// <summary>
        /// 初始化 named pipe connection
        /// </summary>
        public void Init(SceneSelection mode)
        {
            // 建立 named pipe client
            pipeClient = new NamedPipeClient();
            // 綁定事件
            pipeClient.OnDisconnect += pipeClient_OnDisconnect;
            // The message handler receives the received path as sender, not in e.
            pipeClient.OnReceiveMessage += pipeClient_OnReceiveMessage;
            // 啟動named pipe連線
            pipeClient.Start();

            // launch winDetector.exe
            MsgSender.LaunchWinDetector();


            // 讀取xml檔 link的名稱
            linkEdit = LinkEditUnit.GetInstance();
            // Fills the per-mode lists in ModeLinkDictionary; they must be loaded before one of
            // them is bound below.
            linkEdit.LoadModeLink(ModeLinkDictionary);

            // 設定目前的mode 將資料放到Collecction內
            currentMode = mode;
            LinkInfoCollection = ModeLinkDictionary[currentMode];
        }

        /// <summary>
        /// 接收到訊息的事件，判斷色彩模式，會先比對其他mode有相同路徑時，會自動轉換色彩模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pipeClient_OnReceiveMessage(object sender, EventArgs e)
        {
            // The lists change on the UI thread, so they are searched there too.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // Invoke blocks the pipe thread until the UI thread has run this handler again.
                Application.Current.Dispatcher.Invoke(new Action(() => pipeClient_OnReceiveMessage(sender, e)));
                return;
            }
            // 取得接收到的訊息
            string receiveString = (string)sender;
            // break leaves only the inner list, so the scan goes on through later modes; a path
            // stored under several modes switches once per match and ends on the last.
            foreach (var mode in ModeLinkDictionary)
            {
                foreach (var link in mode.Value)
                {
                    if (receiveString.ToLowerInvariant().Equals(link.Path.ToLowerInvariant()))
                    {
                        // This handler already runs on the UI thread, so Invoke runs SetColorModel
                        // at once.
                        Application.Current.Dispatcher.Invoke(new Action(() => { CtrlUnit.SetColorModel(mode.Key); }));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// OnDisconnect pipe event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pipeClient_OnDisconnect(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After Opening the execution file, it will add application path to LinkInfoCollection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openFile_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Count covers every entry, the AddBtn entry too where present, so a list that starts
            // with it takes two links at most. A full list or a path already linked in any mode is
            // ignored without a message. Otherwise the new entry gets Index = position + 1 and is
            // saved under the current mode.
            if (LinkInfoCollection.Count < 3)
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = (Microsoft.Win32.OpenFileDialog)sender;
                if (CheckAppExist(openFileDialog.FileName) == false)
                {
                    LinkInfoCollection.Add(new LinkInfo(openFileDialog.FileName) { FileName = openFileDialog.SafeFileName, Index = LinkInfoCollection.Count + 1 });

                    linkEdit.SaveModeLink(currentMode.ToString(), openFileDialog.SafeFileName, openFileDialog.FileName);
                }
            }
        }

        #region 實作INPC
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }

}
