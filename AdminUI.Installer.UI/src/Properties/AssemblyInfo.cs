using AdminUI.Installer.UI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host loads the assembly named in BootstrapperCore.config and starts this class.
[assembly: BootstrapperApplication(typeof(AdminUIBootstrapper))]
