/*
 * Reads values that the installed product keeps under one HKLM subkey: the program path, the UI
 * and API site names, and the UI URL. Each reader returns null when the subkey or the value is
 * missing.
 */
using Microsoft.Win32;

namespace AdminUI.Installer.UI.Services
{
    public class RegistryManager : IRegistryManager
    {
        public const string AdminUISubKey = @"SOFTWARE\RenviRex\AdminUI";
        public const string ProgramLocation = "ProgramPath";
        public const string UISiteName = "UISiteName";
        public const string ApiSiteName = "ApiSiteName";
        public const string UIUrl = "UIUrl";
        public string ReadAdminUIProgramLocation()
        {
            return ReadFromRegistry(AdminUISubKey, ProgramLocation);
        }

        public string ReadAdminUISiteName()
        {
            return ReadFromRegistry(AdminUISubKey, UISiteName);
        }
        public string ReadAdminApiSiteName()
        {
            return ReadFromRegistry(AdminUISubKey, ApiSiteName);
        }

        public string ReadAdminUIUrl()
        {
            return ReadFromRegistry(AdminUISubKey, UIUrl);
        }

        /// <summary>
        /// Opens the 64-bit view explicitly, so a 32-bit process reads the native key and not its
        /// Wow6432Node copy. The value is returned through ToString, and a subclass can override
        /// this method to replace registry access.
        /// </summary>
        protected virtual string ReadFromRegistry(string key, string name)
        {
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey subKey = localKey.OpenSubKey(key))
                {
                    return subKey?.GetValue(name)?.ToString();
                }
            }
        }
    }
}
