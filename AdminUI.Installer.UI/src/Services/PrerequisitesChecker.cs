/*
 * Checks the registry for IIS, the .NET Framework, and the .NET 6 runtime together with the IIS
 * ASP.NET Core module. Each public check logs its entry, catches any exception, logs the
 * exception's message and returns false, so a missing key or an unexpected value makes the check
 * fail instead of throwing. The version checks read one value under HKLM and compare it with a
 * minimum Version. The runtime and module checks scan subkeys in both the 32-bit and 64-bit
 * registry views. OpenSubKey and HasRuntimeAndIISModule are virtual, so a subclass can replace the
 * registry access.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace AdminUI.Installer.UI.Services
{
    public class PrerequisitesChecker : IPrerequisitesChecker
    {
        /// <summary>
        /// Minimum IIS version, compared with the version taken from VersionString.
        /// </summary>
        public const string IISVersion = "7.0.0";
        public const string IISKey = @"SOFTWARE\Microsoft\InetStp";
        public const string IISVersionValue = "VersionString";

        public const string NetFrameworkKey = @"SOFTWARE\WOW6432Node\Microsoft\NET Framework Setup\NDP\v4\Full";
        public const string NetFrameworkVersionValue = "Version";
        /// <summary>
        /// Minimum .NET Framework version, compared with the Version value under NetFrameworkKey.
        /// </summary>
        public const string NetFrameworkVersion = "4.7.0";

        public const string ValueNameDisplayName = "DisplayName";
        public const string UninstallLocation = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string UninstallLocation64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Matched as a prefix of DisplayName, so an entry for any runtime version starting with
        /// this text counts.
        /// </summary>
        public const string Runtime = "Microsoft .NET Runtime - 6";

        public const string IISModuleLocation = @"SOFTWARE\Microsoft\IIS Extensions";
        /// <summary>
        /// Matched as a subkey name under IISModuleLocation, not against a DisplayName value.
        /// </summary>
        public const string IISModuleName = "IIS AspNetCore Module V2";

        private readonly IShellService shellService;

        public PrerequisitesChecker(IShellService shellService)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
        }

        public bool HasIIS()
        {
            try
            {
                shellService.Log("[CheckIIS] Entered");
                string value = OpenSubKey(IISKey, IISVersionValue);
                if (value != null)
                {
                    // Splits VersionString on spaces and parses the second token: "Version 10.0"
                    // gives 10.0, which is at least 7.0.0, so the result is true. A value with no
                    // space throws IndexOutOfRangeException, which the catch below logs; an
                    // unparsable token returns false.
                    if (Version.TryParse(value.Split(' ')[1], out Version current))
                    {
                        return current >= new Version(IISVersion);
                    }
                }
            }
            catch (Exception exc)
            {
                shellService.Log("[CheckIIS] " + exc.Message);
            }

            return false;
        }

        public bool HasNetCore()
        {
            try
            {
                shellService.Log("[CheckPrerequisitesNetCore] Entered");
                // Registry errors raised while scanning reach the catch below.
                return this.HasRuntimeAndIISModule();
            }
            catch (Exception exc)
            {
                shellService.Log("[CheckPrerequisitesNetCore] " + exc.Message);
            }

            return false;
        }


        /// <summary>
        /// Try to detect the presence of the ASP.Net Core runtime and IIS module in registry.
        /// </summary>
        /// <returns>true if all prerequisites are deemed to be installed otherwise false.</returns>
        protected virtual bool HasRuntimeAndIISModule()
        {
            // The module is checked first. The runtime then has to be found under either the plain
            // or the Wow6432Node uninstall path.
            if (!this.FindInstalledPackage(IISModuleLocation, IISModuleName))
            {
                return false;
            }

            if (!this.FindInstalledPackage(UninstallLocation, Runtime))
            {
                if (!this.FindInstalledPackage(UninstallLocation64, Runtime))
                {
                    return false;
                }
            }

            return true;
        }

        public bool HasNetFramework()
        {
            try
            {
                shellService.Log("[CheckNetFramework] Entered");
                // A missing key or value yields null, and new Version(null) throws, so the result
                // is false. For example, "4.8.04084" parses to 4.8.4084, which is at least 4.7.0.
                var installed = new Version(OpenSubKey(NetFrameworkKey, NetFrameworkVersionValue));
                var required = new Version(NetFrameworkVersion);
                return installed >= required;
            }
            catch (Exception exc)
            {
                shellService.Log("[CheckNetFramework] " + exc.Message);
            }
            return false;
        }

        /// <summary>
        /// Opens the key through Registry.LocalMachine in the process's default view, and returns
        /// null when either the key or the value is absent.
        /// </summary>
        protected virtual string OpenSubKey(string keyName, string valueName)
        {
            // The opened key is disposed when the method returns.
            using RegistryKey localKey = Registry.LocalMachine.OpenSubKey(keyName);
            if (localKey == null) return null;
            return localKey.GetValue(valueName)?.ToString();
        }

        /// <summary>
        /// Look up specific package names in registry
        /// </summary>
        /// <param name="uninstallLocation">Registry key which hold the location of installed applications</param>
        /// <param name="displayName">Registry value what holds the display name of installed application</param>
        /// <returns>true if package found</returns>
        private bool FindInstalledPackage(string uninstallLocation, string displayName)
        {
            using RegistryKey uninstallKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(uninstallLocation);
            using RegistryKey uninstallKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(uninstallLocation);

            // Either view's key may be null when it is absent. The 32-bit view is searched first,
            // and the 64-bit view only if nothing was found.
            bool found = false;
            if (uninstallKey32 != null)
            {
                found = this.CheckItemExists(RegistryView.Registry32, uninstallKey32.Name, uninstallKey32.GetSubKeyNames(), uninstallLocation, displayName);
            }

            if (!found && uninstallKey64 != null)
            {
                found = this.CheckItemExists(RegistryView.Registry64, uninstallKey64.Name, uninstallKey64.GetSubKeyNames(), uninstallLocation, displayName);
            }
            
            return found;
        }

        /// <summary>
        /// Reopens each listed subkey by path in the given view. For the module name, the subkey's
        /// full name is compared with the module's expected path; for other names, the DisplayName
        /// value must start with displayName, ignoring case.
        /// </summary>
        private bool CheckItemExists(RegistryView registryView, string viewName, string[] subKeyNames, string uninstallLocation, string displayName)
        {
            foreach (var subKeyName in subKeyNames)
            {
                // A subkey removed since enumeration opens as null; the null check below skips it.
                // Each key is disposed at the end of its pass.
                using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(uninstallLocation + @"\" + subKeyName);

                string[] valueNames = key?.GetValueNames();

                if (displayName != IISModuleName)
                {
                    if (valueNames != null && valueNames.Contains(ValueNameDisplayName))
                    {
                        var currentValue = key.GetValue(ValueNameDisplayName);
                        // Every DisplayName seen is written to the installer log.
                        shellService.Log(currentValue.ToString());
                        // For example, "Microsoft .NET Runtime - 6.0.5 (x64)" starts with
                        // "Microsoft .NET Runtime - 6". A value that is not a string fails the
                        // type test.
                        if (key.GetValue(ValueNameDisplayName) is string value && value.StartsWith(displayName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // viewName is the full name of the opened parent key, such as
                    // "HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\IIS Extensions", so this is the
                    // module subkey's full path.
                    var iisKeyPath = viewName + @"\" + IISModuleName;

                    var name = key.Name;
                    if (name != null && name.Equals(iisKeyPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        
    }
}
