using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using Actions = AdminUI.Installer.CustomActions.CustomActions;

namespace AdminUI.Installer.Tests.CustomActions
{
    public sealed class FileActionsTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own new folder, because xUnit creates one instance per test. Dispose
        /// deletes the folder with all its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.folder))
            {
                Directory.Delete(this.folder, true);
            }
        }

        [Fact]
        public void CreateLogsFolder_CreatesTheFolder()
        {
            // The parent folder does not exist yet, so the action must create it as well.
            var logs = Path.Combine(this.folder, "Logs");
            var session = new Session(TextWriter.Null) { ["LOGSFOLDER"] = logs };

            Assert.Equal(ActionResult.Success, Actions.CreateLogsFolder(session));
            Assert.True(Directory.Exists(logs));
        }

        [Fact]
        public void RepopulateUiAppSettings_WritesTheJsonWhereThePropertySays()
        {
            Directory.CreateDirectory(this.folder);
            var file = Path.Combine(this.folder, "appsettings.json");
            // The old content must be replaced, not merged.
            File.WriteAllText(file, "{ \"Old\": true }");
            var session = new Session(TextWriter.Null)
            {
                ["UI_APPSETTINGS_JSONSTRING"] = "{ \"UiUrl\": \"https://admin.local\" }",
                ["UI_APPSETTINGS_LOCATION"] = file,
            };

            Assert.Equal(ActionResult.Success, Actions.RepopulateUiAppSettings(session));
            Assert.Equal("{ \"UiUrl\": \"https://admin.local\" }", File.ReadAllText(file));
        }
    }
}
