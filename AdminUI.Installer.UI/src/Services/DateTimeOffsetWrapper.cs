using System;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Wraps DateTimeOffset since it's a struct and can't be mocked
    /// </summary>
    public class DateTimeOffsetWrapper : IDateTimeOffsetWrapper
    {
        /// <summary>
        /// Gets the current DateTimeOffset in Utc time
        /// </summary>
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
