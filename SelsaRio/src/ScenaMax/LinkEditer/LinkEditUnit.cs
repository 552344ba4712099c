/*
 * Keeps a list of linked applications for each display scene in the registry. Each scene is a
 * subkey under LiteLinkAppPath, each value name is an application name, and its data is that
 * application's path. Save and delete work on one value, chosen by scene and application name,
 * through RegistryUnit. LoadModeLink walks every scene subkey under the current-user hive and
 * appends entries into lists, keyed by SceneSelection, that the caller supplies. GetInstance hands
 * out one shared instance.
 */
using GamingOSDLiteLibrary.Helper;
using Microsoft.Win32;
using SelsaRio.APPLink.Info;
using System.Collections.Generic;
using static SelsaRio.ScenaMax.ScenaMaxManager;

namespace SelsaRio.ScenaMax.LinkEditer
{
    class LinkEditUnit
    {
        private static LinkEditUnit instance;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance on every
        /// later call.
        /// </summary>
        public static LinkEditUnit GetInstance()
        {
            if(instance == null)
            {
                instance = new LinkEditUnit();
            }
            return instance;
        }

        /// <summary>
        /// Works on the value named appName inside the subkey built from LiteLinkAppPath plus the
        /// scene name.
        /// </summary>
        public void DeleteModeLink(string modeName, string appName)
        {
            RegistryUnit.DeleteStringKeyValue(RegistryUnit.LiteLinkAppPath + "\\" + modeName, appName);
        }

        public void SaveModeLink(string modeName, string appName, string appPath)
        {
            RegistryUnit.SetStringKeyValue(RegistryUnit.LiteLinkAppPath + "\\" + modeName, appName, appPath);
        }

        /// <summary>
        /// Only scenes already present as dictionary keys receive entries, so the caller must
        /// create their lists first. Existing items are kept and new ones are appended. Index
        /// counts from one past the list's current size, so an empty list gets 1, 2, 3 in the order
        /// the registry returns the values. Nothing happens when the LiteLinkAppPath key is absent.
        /// </summary>
        public void LoadModeLink(Dictionary<SceneSelection, System.Collections.ObjectModel.ObservableCollection<LinkInfo>> dictionary)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryUnit.LiteLinkAppPath))
            {
                if (key != null)
                {
                    string[] modes = key.GetSubKeyNames();
                    foreach (string mode in modes)
                    {
                        using (RegistryKey modeKey = key.OpenSubKey(mode))
                        {
                            string[] appNames = modeKey.GetValueNames();
                            foreach (string appName in appNames)
                            {
                                SceneSelection modeSelect = StringToMode(mode);
                                if (dictionary.ContainsKey(modeSelect))
                                {
                                    dictionary[modeSelect].Add(new LinkInfo(modeKey.GetValue(appName).ToString())
                                    {
                                        FileName = appName,
                                        Index = dictionary[modeSelect].Count + 1
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each subkey name maps to the SceneSelection with the same spelling. Any other name,
        /// including a lowercase one, falls back to CUSTOM, so its links land in the custom list.
        /// </summary>
        private SceneSelection StringToMode(string mode)
        {
            switch (mode)
            {
                case "STANDARD":
                    return SceneSelection.STANDARD;
                case "CINEMA":
                    return SceneSelection.CINEMA;
                case "EYECARE":
                    return SceneSelection.EYECARE;
                case "GAMING":
                    return SceneSelection.GAMING;
                case "CUSTOM":
                    return SceneSelection.CUSTOM;
                case "RTS":
                    return SceneSelection.RTS;
                case "FPS":
                    return SceneSelection.FPS;
                default:
                    return SceneSelection.CUSTOM;
            }
        }
    }
}
