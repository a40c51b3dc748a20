/*
 * Event arguments carrying an error message string, which may be null since the constructor does
 * not check it.
 */
namespace AdminUI.Installer.UI.Models
{
    using System;
    public class ErrorEventArgs : EventArgs
    {
        public string ErrorMessage { get; }

        public ErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }
}
