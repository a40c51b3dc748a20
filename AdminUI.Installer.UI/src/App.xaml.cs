/*
 * Hosts the WPF installer UI inside a WiX Burn bootstrapper application. Burn calls
 * AdminUIBootstrapper.Run, which calls StartUI. StartUI constructs App, which builds one shared
 * SimpleInjector container of singletons, verifies it, merges the embedded style dictionary, and
 * then acts on the requested display mode. It either shows MainWindow or runs a silent uninstall
 * and quits. StartUI then runs the WPF application, and Run ends the engine with 0, or with 1603
 * if anything throws. DebugRunnerActive is static and must be set before App is constructed,
 * because both ConfigureContainer and InvokeApplication read it.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using AdminUI.Install.UIApp;
using AdminUI.Installer.UI.ActionHandlers;
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.TemplateSelectors;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SimpleInjector;

namespace AdminUI.Installer.UI
{
    public partial class App
    {
        /// <summary>
        /// Replaced each time an App is constructed; the lambda registrations and StartApplication
        /// read it, so it must be assigned before ConfigureContainer runs.
        /// </summary>
        internal static Container container;

        public App(BootstrapperApplication bootstrapperApplication)
        {
            container = new Container();

            ConfigureContainer(bootstrapperApplication);
            // The styles are merged before InvokeApplication can create and show MainWindow.
            LoadResourceDictionary();

            // Blocks the constructor until the display-mode branch has finished, so a silent
            // uninstall completes before the constructor returns and Run starts.
            InvokeApplication(bootstrapperApplication).Wait();
        }

        private async Task InvokeApplication(BootstrapperApplication bootstrapperApplication)
        {
            // In debug runs the Burn command is not consulted and the wizard is always shown.
            if (AdminUIBootstrapper.DebugRunnerActive)
            {
                StartApplication();
                return;
            }

            // Unknown and Full show the wizard. Embedded, None and Passive never show a window,
            // and only an Uninstall action does any work there.
            switch (bootstrapperApplication.Command.Display)
            {
                case Display.Unknown:
                case Display.Full:
                    StartApplication();
                    break;
                case Display.Embedded:
                case Display.None:
                case Display.Passive:
                    if (bootstrapperApplication.Command.Action == LaunchAction.Uninstall)
                    {
                        await container.GetInstance<SilentUninstallActionHandler>().Execute();
                    }

                    // On the silent path the shell is told to quit whether or not an uninstall
                    // ran; the argument differs from the true that MainWindow passes when closing.
                    container.GetInstance<IShellService>().Quit(false);
                    return;
            }
        }
        private static void StartApplication()
        {
            container.GetInstance<MainWindow>().Show();
        }

        /// <summary>
        /// Every registration is a singleton. Lambda registrations capture the Burn application and
        /// the container itself, and they are only resolved on first request.
        /// </summary>
        private static void ConfigureContainer(BootstrapperApplication bootstrapperApplication)
        {
            container.Register<Bundle>(Lifestyle.Singleton);
            container.Register<IShellService>(() => new ShellService(bootstrapperApplication, container.GetInstance<Bundle>()), Lifestyle.Singleton);
            container.Register<IPackageReader, PackageReader>(Lifestyle.Singleton);
            container.Register<IDispatcher, Services.Dispatcher>(Lifestyle.Singleton);
            container.Register<IDetect, Detect>(Lifestyle.Singleton);
            container.Register<IPrerequisitesChecker, PrerequisitesChecker>(Lifestyle.Singleton);
            container.Register<ICheckSystemRequirements, CheckSystemRequirements>(Lifestyle.Singleton);
            container.Register<CheckSystemRequirements>(Lifestyle.Singleton);
            container.Register<IInstallSelection, InstallSelection>(Lifestyle.Singleton);
            container.Register<IMissingSystemRequirements, MissingSystemRequirements>(Lifestyle.Singleton);
            container.Register<IEula, Eula>(Lifestyle.Singleton);
            container.Register<ILocations, Locations>(Lifestyle.Singleton);
            container.Register<ILicenseKey, LicenseKey>(Lifestyle.Singleton);
            container.Register<IConfig, Config>(Lifestyle.Singleton);
            container.Register<IIISSetup, IISSetup>(Lifestyle.Singleton);
            container.Register<ICertificateSetup, CertificateSetup>(Lifestyle.Singleton);
            container.Register<IAuditing, Auditing>(Lifestyle.Singleton);
            container.Register<IInstalling, Installing>(Lifestyle.Singleton);
            container.Register<ILogging, Logging>(Lifestyle.Singleton);
            container.Register<ISuccess, Success>(Lifestyle.Singleton);
            container.Register<IMigrations, States.Migrations>(Lifestyle.Singleton);
            container.Register<IComplete, Complete>(Lifestyle.Singleton);
            container.Register<IError, Error>(Lifestyle.Singleton);
            container.Register<IModifyInstall, ModifyInstall>(Lifestyle.Singleton);
            container.Register<IUninstall, Uninstall>(Lifestyle.Singleton);
            container.Register<Tests.States.IModifyComplete, Tests.States.ModifyComplete>(Lifestyle.Singleton);
            container.Register<IUpgrade, Upgrade>(Lifestyle.Singleton);
            container.Register<ISameSiteUpgrade, SameSiteUpgrade>(Lifestyle.Singleton);
            container.Register<IDowngrade, Downgrade>(Lifestyle.Singleton);
            container.Register<InstallerWizard>(Lifestyle.Singleton);
            // This and IWizardFunctions both resolve to the single InstallerWizard instance, so
            // state changed through one interface is seen through the other.
            container.Register<IWizardNavigation>(() => container.GetInstance<InstallerWizard>(), Lifestyle.Singleton);
            container.Register<IWizardFunctions>(() => container.GetInstance<InstallerWizard>(), Lifestyle.Singleton);
            container.Register<IRegistryManager, RegistryManager>(Lifestyle.Singleton);
            container.Register<IWebConfigReader, WebConfigReader>(Lifestyle.Singleton);
            container.Register<IAppSettingsService, AppSettingsService>(Lifestyle.Singleton);
            // The factory is handed the container itself, so it can resolve states itself instead
            // of receiving them as constructor dependencies.
            container.Register<IStateFactory>(() => new StateFactory(container), Lifestyle.Singleton);
            container.Register<IPrintService, PrintService>(Lifestyle.Singleton);
            container.Register<IFileService, FileService>(Lifestyle.Singleton);
            container.Register<ILicenseValidation, LicenseValidation>(Lifestyle.Singleton);

            // StartUI sets this flag before App is built, which is what makes this choice take
            // effect.
            if (AdminUIBootstrapper.DebugRunnerActive)
            {
                container.Register<IProcessRunner, DebugProcessRunner>(Lifestyle.Singleton);
            }
            else
            {
                container.Register<IProcessRunner, ProcessRunner>(Lifestyle.Singleton);
            }
            container.Register<IMigrationCommandFactory, MigrationCommandFactory>(Lifestyle.Singleton);
            container.Register<IConnectionStringOpener, ConnectionStringOpener>(Lifestyle.Singleton);
            container.Register<IAdminUIMigrationRunner, AdminUIMigrationRunner>(Lifestyle.Singleton);
            container.Register<ITestConnectionStringRunner, TestConnectionStringRunner>(Lifestyle.Singleton);
            container.Register<ICertificateService, CertificateService>(Lifestyle.Singleton);

            container.RegisterSingleton<Views.Header.HeaderMainViewModel>();
            container.RegisterSingleton<MainWindow>();
            container.RegisterSingleton<SilentUninstallActionHandler>();

            // Verify builds and checks every registration now. A missing dependency throws during
            // startup, and when StartUI was called from Run the catch there logs it and quits with
            // 1603.
            container.Verify();
        }

        private void LoadResourceDictionary()
        {
            var assemblyForResources = GetType().Assembly;
            // The resource name must match the embedded resource's full name. If it does not,
            // GetManifestResourceStream returns null and loading fails.
            using (var stream = assemblyForResources.GetManifestResourceStream("AdminUI.Installer.UI.StyleDictionary.xaml"))
            {
                var dictionary = XamlReader.Load(stream) as ResourceDictionary;
                Resources.MergedDictionaries.Add(dictionary);
            }
        }
    }
    public class AdminUIBootstrapper : BootstrapperApplication
    {
        public static bool DebugRunnerActive = false;
        /// <summary>
        /// 1603 is the Windows Installer code for a fatal error, which Burn reports as the exit
        /// code.
        /// </summary>
        private const int ERROR_INSTALL_FAILURE = 1603;
        private App _app;

        /// <summary>
        /// StartUI returns only when the WPF application stops running, so Quit(0) marks a normal
        /// end of the UI session.
        /// </summary>
        protected override void Run()
        {
            try
            {
                StartUI();

                Engine.Quit(0);
            }
            catch (Exception e)
            {
                // A failure to start or run the UI is logged and still ends the engine, as a failure.
                Engine.Log(LogLevel.Error, e.ToString());
                Engine.Quit(ERROR_INSTALL_FAILURE);
            }
        }

        /// <summary>
        /// Writes a console trace and then keeps the base elevation behaviour.
        /// </summary>
        protected override void OnElevate(ElevateEventArgs args)
        {
            Console.WriteLine("In On Elevate");
            base.OnElevate(args);
        }

        /// <summary>
        /// Run calls this with the default false. Passing true switches to DebugProcessRunner and
        /// always shows the wizard.
        /// </summary>
        public void StartUI(bool debug = false)
        {
            // This must come before new App, because construction reads the flag.
            DebugRunnerActive = debug;

            _app = new App(this);
            // Starts the WPF dispatcher loop, which returns only when the application shuts down.
            _app.Run();
        }
    }
}
