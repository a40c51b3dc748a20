extern alias ui;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using ui::AdminUI.Installer.UI.Migrations;
using ui::AdminUI.Installer.UI.Models;
using ui::AdminUI.Installer.UI.Services;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ProgressEventArgs = ui::AdminUI.Installer.UI.Models.ProgressEventArgs;

namespace AdminUI.Installer.Tests.UI
{
    /// <summary>
    /// Stands where Burn's engine would: plan and apply are recorded.
    /// </summary>
    internal class FakeShellService : IShellService
    {
        public InstallationSettings Settings { get; } = new InstallationSettings();
        public string LastErrorMessage { get; set; }
        public LaunchAction Action { get; set; } = LaunchAction.Install;
        public List<LaunchAction> Planned { get; } = new List<LaunchAction>();
        public int Applied { get; private set; }
        public List<bool> Quits { get; } = new List<bool>();
        public List<string> Logs { get; } = new List<string>();

        public event EventHandler<ProgressEventArgs> ShellProgress;
        /// <summary>
        /// Handlers are dropped, so this event is never raised.
        /// </summary>
        public event EventHandler BootstrapperErrorOccured { add { } remove { } }

        public Task Detect() => Task.CompletedTask;

        public Task Plan(LaunchAction action)
        {
            this.Planned.Add(action);
            return Task.CompletedTask;
        }

        public Task Apply()
        {
            this.Applied++;
            // Progress is raised synchronously, before the completed task is returned.
            this.ShellProgress?.Invoke(this, new ProgressEventArgs("AdminUI", 100));
            return Task.CompletedTask;
        }

        public void Log(string message) => this.Logs.Add(message);

        public bool Quit(bool confirmation = true)
        {
            this.Quits.Add(confirmation);
            // Quit always succeeds and records the confirmation flag it was given.
            return true;
        }
    }

    internal class InlineDispatcher : IDispatcher
    {
        /// <summary>
        /// Runs on the calling thread before returning. Under BurnEngineDouble that is a pool
        /// thread.
        /// </summary>
        public void ToUIThread(Action action) => action();
    }

    internal class FakePackageReader : IPackageReader
    {
        public List<BundlePackage> Packages { get; set; } = new List<BundlePackage>();

        /// <summary>
        /// The same list is returned, so additions made after loading are seen.
        /// </summary>
        public List<BundlePackage> LoadPackages() => this.Packages;
    }

    internal class FakePrerequisitesChecker : IPrerequisitesChecker
    {
        public bool IIS { get; set; } = true;
        public bool NetCore { get; set; } = true;
        public bool NetFramework { get; set; } = true;

        public bool HasIIS() => this.IIS;
        public bool HasNetCore() => this.NetCore;
        public bool HasNetFramework() => this.NetFramework;
    }

    internal class FakeRegistryManager : IRegistryManager
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public string ReadAdminUIProgramLocation() => this.Read(RegistryManager.ProgramLocation);
        public string ReadAdminUISiteName() => this.Read(RegistryManager.UISiteName);
        public string ReadAdminApiSiteName() => this.Read(RegistryManager.ApiSiteName);

        /// <summary>
        /// Unset names read as null.
        /// </summary>
        private string Read(string name) => this.Values.TryGetValue(name, out var value) ? value : null;
    }

    /// <summary>
    /// Answers each run of the migration tool with the text given for its arguments.
    /// </summary>
    internal class FakeProcessRunner : IProcessRunner
    {
        public List<string> Runs { get; } = new List<string>();
        public HashSet<string> Directories { get; } = new HashSet<string>();
        public Func<string, string> Output { get; set; } = args => string.Empty;

        public Task<string> Run(string[] args, string directory)
        {
            // Arguments are joined with single spaces, so Output keys on that line; arguments
            // containing spaces can't be told apart.
            var line = string.Join(" ", args);
            // Runs may arrive from several threads, and List and HashSet are not thread-safe.
            lock (this.Runs)
            {
                this.Runs.Add(line);
                this.Directories.Add(directory);
            }

            return Task.FromResult(this.Output(line));
        }

        public void DisplayHyperlink(Uri uri)
        {
        }

        public void SendErrorEmail(string message)
        {
        }
    }

    internal class FakeFileService : IFileService
    {
        public HashSet<string> Files { get; } = new HashSet<string>();

        public void LoadEula(System.Windows.Controls.RichTextBox textBox)
        {
        }

        public bool FileLocationExists(string fileLocation) => this.Files.Contains(fileLocation);

        /// <summary>
        /// Answers as if the start location were chosen unchanged.
        /// </summary>
        public string ChooseFileLocation(string startLocation) => startLocation;
    }

    internal class FakePrintService : IPrintService
    {
        public void PrintEula()
        {
        }
    }

    /// <summary>
    /// The real reader, with an existing install's files given in memory.
    /// </summary>
    internal class InMemoryWebConfigReader : WebConfigReader
    {
        public InMemoryWebConfigReader(IShellService shellService, FakeFileService fileService, Bundle bundle, IAppSettingsService appSettingsService)
            : base(shellService, fileService, bundle, appSettingsService)
        {
            // Kept as the fake so Add can mark paths as existing.
            this.Files = fileService;
        }

        public FakeFileService Files { get; }

        public Dictionary<string, string> Contents { get; } = new Dictionary<string, string>();

        public void Add(string path, string content)
        {
            this.Contents[path] = content;
            // A path needs content and existence both: the existence check passes and the read
            // then finds it.
            this.Files.Files.Add(path);
        }

        /// <summary>
        /// An unadded path throws KeyNotFoundException; text that isn't XML throws XmlException.
        /// </summary>
        protected override XDocument ReadWebConfig(string location) => XDocument.Parse(this.Contents[location]);

        /// <summary>
        /// A missing appsettings file reads as empty text.
        /// </summary>
        protected override string ReadUiAppSettings(string location) => this.Contents.TryGetValue(location, out var json) ? json : string.Empty;
    }
}
