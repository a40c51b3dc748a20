/*
 * Backs the audit step of the installer wizard. It exposes the audit toggle, the audit culture and
 * the audit connection string as views over the shared shell settings, so edits from the view
 * model land straight in those settings. The culture is shown to the user as a display name and
 * stored as a culture key, and the AuditCultures table converts it in both directions. Next
 * advances to the logging step only when the step is valid, and before that it fills an empty
 * audit connection string from the identity server connection string.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Auditing;
using System.Collections.Generic;

namespace AdminUI.Installer.UI.States
{
    public class Auditing : StepState, IAuditing
    {
        private AuditingViewModel viewModel;
        public ObservableAction TestConnectionStringTask { get; set; }
        /// <summary>
        /// Maps stored culture keys to the display names shown to the user; lookups go in either
        /// direction and take the first match.
        /// </summary>
        public ReadOnlyDictionary<string, string> AuditCultures { get; } = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>()
        { {"en-GB","English [EN-GB]"}, {"de","German [DE]"}, {"es","Spanish [ES]"}, {"zh-TW","Chinese (Traditional) [zh-TW]"}, {"zh-CN", "Chinese (Simplified) [zh-CN]"} });
        private readonly IShellService shellService;
        private readonly ITestConnectionStringRunner testConnectionStringRunner;
        public const string AuditTitle = "Audit";

        public Auditing(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, ITestConnectionStringRunner testConnectionStringRunner)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            this.testConnectionStringRunner = testConnectionStringRunner ?? throw new ArgumentNullException(nameof(testConnectionStringRunner));
            // Built once per step instance, so every call to StartTestAuditConnectionStringTask
            // reuses this one action object for the audit test.
            TestConnectionStringTask = new ObservableAction(() => testConnectionStringRunner.RunAuditTest(), AuditTitle);

            viewModel = new AuditingViewModel(this);
        }

        public override StateViewModel ViewModel => viewModel;

        public async Task StartTestAuditConnectionStringTask()
        {
            await TestConnectionStringTask.Start();
        }

        public bool EnableAudit { get => shellService.Settings.AdminUiSettings.AuditReadActions; set => shellService.Settings.AdminUiSettings.AuditReadActions = value; }
        /// <summary>
        /// Example: a stored "de" reads as "German [DE]", and setting "German [DE]" stores "de"; a
        /// value not in the table matches no entry, so the default pair's null key is stored.
        /// </summary>
        public string Culture { get => ConvertToCultureValue(shellService.Settings.AdminUiSettings.AuditCulture); set => shellService.Settings.AdminUiSettings.AuditCulture = ConvertToCultureKey(value); }
        public string AuditConnection { get => shellService.Settings.AdminUiSettings.AuditConnectionString; set => shellService.Settings.AdminUiSettings.AuditConnectionString = value; }
        public bool Valid()
        {
            // When audit is disabled nothing else is checked; when it is enabled, the stored key
            // must map to a known display name, so a null or unknown culture fails.
            return !EnableAudit || (!string.IsNullOrEmpty(Culture) && AuditCultures.Any(x => x.Value == Culture));
        }

        public override void Next()
        {
            if (Valid())
            {
                // Runs only after validation passes, so an invalid step stays on this page and
                // leaves the audit connection string untouched.
                EnsureAuditConnectionStringFilled(shellService.Settings.IdentityServerConnectionString);
                SetNextState<ILogging>();
            }
        }

        private void EnsureAuditConnectionStringFilled(string settingsIdentityServerConnectionString)
        {
            if (string.IsNullOrEmpty(shellService.Settings.AdminUiSettings.AuditConnectionString))
                shellService.Settings.AdminUiSettings.AuditConnectionString = settingsIdentityServerConnectionString;
        }

        private string ConvertToCultureKey(string value)
        {
            return AuditCultures.FirstOrDefault(w => w.Value == value).Key;
        }

        private string ConvertToCultureValue(string key)
        {
            return AuditCultures.FirstOrDefault(w => w.Key == key).Value;
        }
    }
}
