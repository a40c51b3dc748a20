using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.Views.Modify;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Detects the installed bundle and routes to the matching step.
    /// </summary>
    public interface IDetect : IState
    {
        Task StartDetect();
    }

    /// <summary>
    /// Checks the prerequisites before a fresh install.
    /// </summary>
    public interface ICheckSystemRequirements : IState
    {
        Task CheckRequisitesExist();
    }

    /// <summary>
    /// Lists the missing prerequisites.
    /// </summary>
    public interface IMissingSystemRequirements : IState
    {
        void CheckRequirements();

        bool MissingNetFx { get; }

        bool MissingNetCore { get; }

        bool MissingIIS { get; }
    }

    /// <summary>
    /// Chooses whether the sample IdentityServer is installed.
    /// </summary>
    public interface IInstallSelection : IState
    {
        bool InstallIdentityServer { get; set; }
    }

    /// <summary>
    /// The licence agreement step.
    /// </summary>
    public interface IEula : IState
    {
        bool Accepted { get; set; }
    }

    /// <summary>
    /// The install folder step.
    /// </summary>
    public interface ILocations : IState
    {
        string Location { get; set; }
    }

    /// <summary>
    /// The licence key step.
    /// </summary>
    public interface ILicenseKey : IState
    {
        string LicenseValue { get; set; }

        bool ValidKey();

        void LicenseKeyData();
    }

    /// <summary>
    /// The database provider and connection strings step.
    /// </summary>
    public interface IConfig : IState
    {
        ReadOnlyCollection<string> DatabaseProviders { get; }

        string DataProvider { get; set; }

        string IdentityServerConnection { get; set; }

        string IdentityConnection { get; set; }

        bool TargetIdentityServer4 { get; set; }

        bool HideVersionSelect { get; }

        bool Valid();

        ObservableAction TestConnectionStringTask { get; set; }

        Task StartTestConnectionStringTask();

        ObservableAction CreateIdentityServerObservable();

        ObservableAction CreateIdentityObservable();
    }

    /// <summary>
    /// The site name and URLs step.
    /// </summary>
    public interface IIISSetup : IState
    {
        string UIWebsiteName { get; set; }

        string AuthorityUrl { get; set; }

        string UiUrl { get; set; }

        bool Valid();
    }

    /// <summary>
    /// The HTTPS certificate step.
    /// </summary>
    public interface ICertificateSetup : IState
    {
        bool BundleIsUpgrade { get; }

        string CertificateInstallationType { get; set; }

        List<Models.CertStore> LoadCertificateStores();

        void SelectCertificate(Models.CertStore store);
    }

    /// <summary>
    /// The auditing step.
    /// </summary>
    public interface IAuditing : IState
    {
        ObservableAction TestConnectionStringTask { get; set; }

        ReadOnlyDictionary<string, string> AuditCultures { get; }

        Task StartTestAuditConnectionStringTask();

        bool EnableAudit { get; set; }

        string Culture { get; set; }

        string AuditConnection { get; set; }

        bool Valid();
    }

    /// <summary>
    /// The logging step.
    /// </summary>
    public interface ILogging : IState
    {
        string LogLocation { get; set; }

        bool LogsEnabled { get; set; }

        bool Valid();
    }

    /// <summary>
    /// Plans and applies the install.
    /// </summary>
    public interface IInstalling : IState
    {
        Task Plan();
    }

    /// <summary>
    /// Chooses the migrations to run after the install.
    /// </summary>
    public interface ISuccess : IState
    {
        bool InsertIdentityMigrationHistory { get; set; }

        bool InsertIdentityServerMigrationHistory { get; set; }

        bool AdminUI { get; set; }

        bool Identity { get; set; }

        bool IdentityServer { get; set; }

        bool Auditing { get; set; }

        string IdentityConnectionString { get; set; }

        string IdentityServerConnectionString { get; set; }

        string AuditingConnectionString { get; set; }
    }

    /// <summary>
    /// Runs the chosen migrations.
    /// </summary>
    public interface IMigrations : IState
    {
        ObservableCollection<ObservableAction> Tasks { get; }

        Task StartMigrations();

        bool InstallingIDSSample();
    }

    /// <summary>
    /// The last page of an install.
    /// </summary>
    public interface IComplete : IState
    {
        bool LaunchAdminUI { get; set; }

        bool MigrationsSuccessful { get; set; }

        bool InstallingIDSSample { get; }

        string AdminUIUrl { get; }

        string AdminApiSwaggerUrl { get; }

        string IDSSampleUrl { get; }
    }

    /// <summary>
    /// Shows the engine's last error.
    /// </summary>
    public interface IError : IState
    {
        string ErrorMessage { get; }

        void SendEmail();
    }

    /// <summary>
    /// Lists the installed packages to remove, or reruns the migrations.
    /// </summary>
    public interface IModifyInstall : IState
    {
        ObservableCollection<PackageViewModel> Packages { get; }

        void DiscoverPackages();
    }

    /// <summary>
    /// Removes the chosen packages.
    /// </summary>
    public interface IUninstall : IState
    {
        string[] UninstallList { get; set; }

        Task ModifyInstall();
    }

    /// <summary>
    /// Upgrades an install of version 6.3 or later.
    /// </summary>
    public interface IUpgrade : IState
    {
        void ReadExistingSettings();

        string InstalledVersion { get; }

        string UpgradeVersion { get; }
    }

    /// <summary>
    /// Upgrades an install older than 6.3 onto one site.
    /// </summary>
    public interface ISameSiteUpgrade : IState
    {
        void ReadExistingSettings();

        string InstalledVersion { get; }

        string UpgradeVersion { get; }
    }

    /// <summary>
    /// Refuses to install an older version over a newer one.
    /// </summary>
    public interface IDowngrade : IState
    {
        string InstalledVersion { get; }

        string BundleVersion { get; }
    }
}
