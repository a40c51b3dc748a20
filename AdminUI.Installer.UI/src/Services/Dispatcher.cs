/*
 * Runs actions synchronously on the WPF application's UI thread, blocking the caller until done.
 */
using System;

namespace AdminUI.Installer.UI.Services
{
    public class Dispatcher : IDispatcher
    {
        public void ToUIThread(Action action)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }
    }
}
