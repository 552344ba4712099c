using Microsoft.Win32;

namespace GamingOSDLiteLibrary.Helper
{
    /// <summary>
    /// String values under HKEY_CURRENT_USER.
    /// </summary>
    public static class RegistryUnit
    {
        /// <summary>
        /// Holds one subkey per mode, each with one string value per linked application.
        /// </summary>
        public const string LiteLinkAppPath = @"Software\SelsaRio\LinkApp";

        /// <summary>
        /// Creates the key when it does not exist yet.
        /// </summary>
        public static void SetStringKeyValue(string keyPath, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// A missing key or value is left as it is.
        /// </summary>
        public static void DeleteStringKeyValue(string keyPath, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
            {
                key?.DeleteValue(name, false);
            }
        }
    }
}
