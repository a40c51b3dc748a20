using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace AdminUI.Installer.Tests.CustomActions
{
    public class LogsFolderTests
    {
        [Fact]
        public void CreateLogsFolder_CreatesTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Logs");
            var session = new Session(TextWriter.Null) { ["LOGSFOLDER"] = folder };

            var result = AdminUI.Installer.CustomActions.CustomActions.CreateLogsFolder(session);

            Assert.Equal(ActionResult.Success, result);
            Assert.True(Directory.Exists(folder));
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }
    }
}
