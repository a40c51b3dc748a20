extern alias ui;

using ui::AdminUI.Installer.UI.Migrations;
using ui::AdminUI.Installer.UI.Models;
using ui::AdminUI.Installer.UI.Services;
using ui::AdminUI.Installer.UI.States;
using SimpleInjector;
using IModifyComplete = ui::AdminUI.Installer.UI.Tests.States.IModifyComplete;
using ModifyComplete = ui::AdminUI.Installer.UI.Tests.States.ModifyComplete;

namespace AdminUI.Installer.Tests.UI
{
    /// <summary>
    /// The installer's container as App builds it, with Burn's engine, the registry, the
    /// migration tool and the UI thread replaced by test doubles.
    /// </summary>
    internal sealed class InstallerHarness
    {
        /// <summary>
        /// The shell service is the test double unless one is built over the bundle.
        /// </summary>
        public InstallerHarness(System.Func<Bundle, IShellService> shellService = null)
        {
            var c = this.Container;
            // Bundle is initialized before this body runs, so the factory and the container get
            // the same bundle. Shell casts this field, so it throws unless no factory was given.
            this.ShellService = shellService?.Invoke(this.Bundle) ?? new FakeShellService();
            c.RegisterInstance(this.Bundle);
            c.RegisterInstance(this.ShellService);
            c.RegisterInstance<IPackageReader>(this.PackageReader);
            c.RegisterInstance<IDispatcher>(new InlineDispatcher());
            c.RegisterInstance<IPrerequisitesChecker>(this.Prerequisites);
            c.RegisterInstance<IRegistryManager>(this.Registry);
            c.RegisterInstance<IProcessRunner>(this.Runner);
            c.RegisterInstance<IFileService>(this.Files);
            c.RegisterInstance<IPrintService>(new FakePrintService());
            // States and tests share one InMemoryWebConfigReader, so files added through
            // ExistingInstall are the ones read.
            c.Register<IWebConfigReader>(() => this.ExistingInstall, Lifestyle.Singleton);
            // Built by hand because the constructor takes the concrete fake file service. The
            // settings service is resolved only when the reader is first built.
            c.Register<InMemoryWebConfigReader>(() => new InMemoryWebConfigReader(this.ShellService, this.Files, this.Bundle, c.GetInstance<IAppSettingsService>()), Lifestyle.Singleton);

            // Every step is a singleton, so a state fetched by GoTo is the same object the wizard
            // later moves to.
            c.Register<IDetect, Detect>(Lifestyle.Singleton);
            c.Register<ICheckSystemRequirements, CheckSystemRequirements>(Lifestyle.Singleton);
            c.Register<IInstallSelection, InstallSelection>(Lifestyle.Singleton);
            c.Register<IMissingSystemRequirements, MissingSystemRequirements>(Lifestyle.Singleton);
            c.Register<IEula, Eula>(Lifestyle.Singleton);
            c.Register<ILocations, Locations>(Lifestyle.Singleton);
            c.Register<ILicenseKey, LicenseKey>(Lifestyle.Singleton);
            c.Register<IConfig, Config>(Lifestyle.Singleton);
            c.Register<IIISSetup, IISSetup>(Lifestyle.Singleton);
            c.Register<ICertificateSetup, CertificateSetup>(Lifestyle.Singleton);
            c.Register<IAuditing, Auditing>(Lifestyle.Singleton);
            c.Register<IInstalling, Installing>(Lifestyle.Singleton);
            c.Register<ILogging, Logging>(Lifestyle.Singleton);
            c.Register<ISuccess, Success>(Lifestyle.Singleton);
            c.Register<IMigrations, ui::AdminUI.Installer.UI.States.Migrations>(Lifestyle.Singleton);
            c.Register<IComplete, Complete>(Lifestyle.Singleton);
            c.Register<IError, Error>(Lifestyle.Singleton);
            c.Register<IModifyInstall, ModifyInstall>(Lifestyle.Singleton);
            c.Register<IUninstall, Uninstall>(Lifestyle.Singleton);
            c.Register<IModifyComplete, ModifyComplete>(Lifestyle.Singleton);
            c.Register<IUpgrade, Upgrade>(Lifestyle.Singleton);
            c.Register<ISameSiteUpgrade, SameSiteUpgrade>(Lifestyle.Singleton);
            c.Register<IDowngrade, Downgrade>(Lifestyle.Singleton);
            c.Register<InstallerWizard>(Lifestyle.Singleton);
            // Navigation and functions resolve the one wizard instance.
            c.Register<IWizardNavigation>(() => c.GetInstance<InstallerWizard>(), Lifestyle.Singleton);
            c.Register<IWizardFunctions>(() => c.GetInstance<InstallerWizard>(), Lifestyle.Singleton);
            c.Register<IAppSettingsService, AppSettingsService>(Lifestyle.Singleton);
            c.Register<IStateFactory>(() => new StateFactory(c), Lifestyle.Singleton);
            c.Register<ILicenseValidation, LicenseValidation>(Lifestyle.Singleton);
            c.Register<IMigrationCommandFactory, MigrationCommandFactory>(Lifestyle.Singleton);
            c.Register<IConnectionStringOpener, ConnectionStringOpener>(Lifestyle.Singleton);
            c.Register<IAdminUIMigrationRunner, AdminUIMigrationRunner>(Lifestyle.Singleton);
            c.Register<ITestConnectionStringRunner, TestConnectionStringRunner>(Lifestyle.Singleton);
            c.Register<ICertificateService, CertificateService>(Lifestyle.Singleton);
        }

        public Container Container { get; } = new Container();

        public IShellService ShellService { get; }

        public FakeShellService Shell => (FakeShellService)this.ShellService;

        public FakePackageReader PackageReader { get; } = new FakePackageReader();

        public FakePrerequisitesChecker Prerequisites { get; } = new FakePrerequisitesChecker();

        public FakeRegistryManager Registry { get; } = new FakeRegistryManager();

        public FakeProcessRunner Runner { get; } = new FakeProcessRunner();

        public FakeFileService Files { get; } = new FakeFileService();

        /// <summary>
        /// SimpleInjector locks the container on first resolve, so every registration must be in
        /// the constructor.
        /// </summary>
        public InMemoryWebConfigReader ExistingInstall => this.Container.GetInstance<InMemoryWebConfigReader>();

        public Bundle Bundle { get; } = new Bundle();

        public InstallerWizard Wizard => this.Container.GetInstance<InstallerWizard>();

        public InstallationSettings Settings => this.ShellService.Settings;

        public T State<T>() where T : class, IState => this.Container.GetInstance<T>();

        /// <summary>
        /// Puts the wizard on the given step, as the step before it would.
        /// </summary>
        public T GoTo<T>() where T : class, IState
        {
            var state = this.State<T>();
            // Earlier steps are skipped, so anything they would set must be set by the test.
            this.Wizard.NextState(state);
            return state;
        }

        public static BundlePackage Package(string id, string displayName, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState state)
        {
            return new BundlePackage { Id = id, DisplayName = displayName, CurrentState = state };
        }
    }
}
