using System;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Runs an action on the UI thread.
    /// </summary>
    public interface IDispatcher
    {
        void ToUIThread(Action action);
    }
}
