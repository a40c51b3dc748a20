extern alias ui;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ui::AdminUI.Installer.UI.Models;
using ui::AdminUI.Installer.UI.Services;

namespace AdminUI.Installer.Tests.UI
{
    /// <summary>
    /// Burn's engine as the bootstrapper application sees it: variables kept in memory, and
    /// detect, plan and apply answered from another thread with the callbacks Burn makes.
    /// </summary>
    internal sealed class BurnEngineDouble : IBootstrapperEngine
    {
        /// <summary>
        /// Both are HRESULTs kept as int. The hex literals exceed int.MaxValue, so they need
        /// unchecked.
        /// </summary>
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_NOTFOUND = unchecked((int)0x80070490);

        private BurnEngineDouble(IBootstrapperApplication application)
        {
            this.Application = application;
        }

        public IBootstrapperApplication Application { get; }

        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        public Dictionary<string, PackageState> DetectedPackages { get; } = new Dictionary<string, PackageState>();

        public (Version Version, RelatedOperation Operation)? RelatedBundle { get; set; }

        public Dictionary<string, RequestState> PlannedPackages { get; } = new Dictionary<string, RequestState>();

        public List<LaunchAction> Plans { get; } = new List<LaunchAction>();

        /// <summary>
        /// A shell service over a bootstrapper application driven by this engine, for an install
        /// as Burn's command line would set it.
        /// </summary>
        public static (ShellService Shell, BurnEngineDouble Engine) Create(Bundle bundle)
        {
            var application = new TestBootstrapper();
            var engine = new BurnEngineDouble(application);
            // Engine's constructor is not public, so reflection wraps this double the way Burn's
            // host would. If the constructor's signature changes, GetConstructor returns null and
            // this line throws.
            var burnEngine = typeof(Engine).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(IBootstrapperEngine) }, null)
                .Invoke(new object[] { engine });
            // BootstrapperApplication.Engine has no public setter. It is set before the shell
            // service is built, so the service is built over an application whose engine is
            // already in place.
            typeof(BootstrapperApplication).GetProperty(nameof(BootstrapperApplication.Engine)).GetSetMethod(true).Invoke(application, new[] { burnEngine });
            return (new InstallShellService(application, bundle), engine);
        }

        /// <summary>
        /// Returns at once and calls back from a pool thread, as Burn does. Callers must wait for
        /// OnDetectComplete rather than for this call.
        /// </summary>
        public void Detect(IntPtr hwndParent) => Task.Run(() =>
        {
            if (this.RelatedBundle is var (version, operation))
            {
                // The related bundle is reported before package states, and OnDetectComplete comes
                // last, so handlers have everything by completion. Only version and operation
                // vary; the other arguments are fixed.
                this.Application.OnDetectRelatedBundle("{bundle}", RelationType.Upgrade, string.Empty, true, Engine.VersionToLong(version), operation);
            }

            foreach (var package in this.DetectedPackages)
            {
                this.Application.OnDetectPackageComplete(package.Key, 0, package.Value);
            }

            this.Application.OnDetectComplete(0);
        });

        public void Plan(LaunchAction action)
        {
            // Recorded before the background task starts, so a test sees the action even if
            // planning never completes.
            this.Plans.Add(action);
            Task.Run(() =>
            {
                // Only detected packages are planned. Each starts at None, and whatever the
                // application's OnPlanPackageBegin writes through ref is recorded.
                foreach (var id in this.DetectedPackages.Keys)
                {
                    var state = RequestState.None;
                    this.Application.OnPlanPackageBegin(id, ref state);
                    this.PlannedPackages[id] = state;
                }

                this.Application.OnPlanComplete(0);
            });
        }

        public void Apply(IntPtr hwndParent) => Task.Run(() =>
        {
            // Full progress, then completion; no package is touched.
            this.Application.OnProgress(100, 100);
            this.Application.OnApplyComplete(0, ApplyRestart.None);
        });

        public void Quit(int dwExitCode)
        {
        }

        public void Log(LogLevel level, string wzMessage)
        {
        }

        /// <summary>
        /// Versions are stored as the same long as numerics, which lets GetVariableVersion share
        /// the numeric getter.
        /// </summary>
        public void SetVariableString(string wzVariable, IntPtr wzValue) => this.Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);

        public void SetVariableNumeric(string wzVariable, long llValue) => this.Variables[wzVariable] = llValue;

        public void SetVariableVersion(string wzVariable, long qwValue) => this.Variables[wzVariable] = qwValue;

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            // A missing name gives 0 with E_NOTFOUND. A present value must be a boxed long,
            // because unboxing a string throws InvalidCastException.
            pllValue = this.Variables.TryGetValue(wzVariable, out var value) ? (long)value : 0;
            return value == null ? E_NOTFOUND : 0;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue) => this.GetVariableNumeric(wzVariable, out pqwValue);

        /// <summary>
        /// Burn's contract: the value and its terminating null are copied when the buffer holds
        /// them; otherwise the needed length is returned with E_MOREDATA.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            if (!this.Variables.TryGetValue(wzVariable, out var value))
            {
                return E_NOTFOUND;
            }

            // A null value reads as empty. For "abc", text is "abc\0", length 4.
            var text = (value?.ToString() ?? string.Empty) + "\0";
            // A null buffer is a size query. For "abc", a buffer of 3 gets pcchValue = 4 and
            // E_MOREDATA.
            if (wzValue == IntPtr.Zero || pcchValue < text.Length)
            {
                pcchValue = text.Length;
                return E_MOREDATA;
            }

            Marshal.Copy(text.ToCharArray(), 0, wzValue, text.Length);
            // The returned count excludes the terminator: "abc" copies 4 chars and reports 3.
            pcchValue = text.Length - 1;
            return 0;
        }

        /// <summary>
        /// Engine calls the driven flows don't make throw, so a new dependency on one fails a test
        /// instead of passing quietly.
        /// </summary>
        public void CloseSplashScreen() => throw new NotSupportedException();
        public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void GetPackageCount(out int pcPackages) => throw new NotSupportedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();

        private sealed class TestBootstrapper : BootstrapperApplication
        {
            /// <summary>
            /// Nothing runs on its own; tests call the engine and its callbacks directly.
            /// </summary>
            protected override void Run()
            {
            }
        }

        /// <summary>
        /// Burn sets the launch action from its command line, which a test cannot build.
        /// </summary>
        private sealed class InstallShellService : ShellService
        {
            public InstallShellService(BootstrapperApplication bootstrapper, Bundle bundle) : base(bootstrapper, bundle)
            {
            }

            public override LaunchAction Action => LaunchAction.Install;
        }
    }
}
