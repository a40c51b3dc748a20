using System;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Gives the current time, so it can be replaced in tests.
    /// </summary>
    public interface IDateTimeOffsetWrapper
    {
        DateTimeOffset UtcNow { get; }
    }
}
