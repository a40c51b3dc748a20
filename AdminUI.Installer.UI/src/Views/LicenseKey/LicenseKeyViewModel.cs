/*
 * View model for step 3, entering the license key, and a WPF INotifyDataErrorInfo source so the
 * bound field can show messages. Each edit of LicenseValue writes the text into the ILicenseKey
 * state, notifies the view, validates, and then re-queries the buttons. Validation records
 * messages in Errors under the property's name and raises ErrorsChanged whenever that list gains
 * or loses an entry. Whether Next is enabled is decided separately by state.ValidKey(), not by the
 * recorded errors.
 */
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using AdminUI.Installer.UI.Views.Header;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AdminUI.Installer.UI.Views.LicenseKey
{
    public class LicenseKeyViewModel : StepStateViewModel, IStepInformation, IButtonsNextBackCancel, INotifyDataErrorInfo
    {
        private readonly ILicenseKey state;

        /// <summary>
        /// Keys are property names and values are their messages; HasErrors is true while any key
        /// exists, so ClearErrors removes the key instead of leaving an empty list.
        /// </summary>
        public Dictionary<string, List<string>> Errors = new Dictionary<string, List<string>>();

        public LicenseKeyViewModel(ILicenseKey state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public int StepNumber => 3;

        public string LicenseValue
        {
            get => state.LicenseValue;
            set
            {
                state.LicenseValue = value;
                OnPropertyChanged(nameof(LicenseValue));
                // Validation runs on every edit, before the buttons re-query, so the message and
                // the Next state both reflect the value just typed.
                ValidateLicense();
                RaiseEvaluateCommands();
            }
        }

        public override bool CanExecuteNext()
        {
            return state.ValidKey();
        }

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                // A property with no recorded messages, or an empty property name, yields null
                // rather than an empty list.
                return this.Errors.ContainsKey(propertyName) ? (this.Errors[propertyName]) : null;
            }

            return null;
        }


        public bool HasErrors => this.Errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public void ValidateLicense()
        {
            // Clearing first drops messages left from the previous value; ClearErrors raises
            // ErrorsChanged only if an entry was actually removed.
            ClearErrors(nameof(LicenseValue));

            if (string.IsNullOrWhiteSpace(LicenseValue))
            {
                AddError(nameof(LicenseValue), "License cannot be empty");
                return;
            }

            try
            {
                // The result is discarded; the call is made only for the exceptions it throws when
                // the key cannot be used.
                state.LicenseKeyData();
            }
            catch (Exception e)
            {
                // Matching is by the exception's type name, so an exception of any other type is
                // caught and adds no message.
                switch (e.GetType().Name)
                {
                    case "AdminUIInvalidLicenseException":
                        // This case shows the exception's own message, while the other two cases
                        // use fixed text.
                        AddError(nameof(LicenseValue), e.Message);
                        break;

                    case "InvalidAudienceLicenseException":
                        AddError(nameof(LicenseValue), "Audience is invalid for this license");
                        break;

                    case "LicenseExpiredException":
                        AddError(nameof(LicenseValue), "License has expired");
                        break;
                }
            }
        }

        public void AddError(string propertyName, string error)
        {
            if (!this.Errors.ContainsKey(propertyName))
            {
                this.Errors[propertyName] = new List<string>();

            }
            // A message already in the list is not added again, so repeating the same error raises
            // no second ErrorsChanged.
            if (!this.Errors[propertyName].Contains(error))
            {
                this.Errors[propertyName].Add(error);
                this.OnErrorsChanged(propertyName);
            }
        }

        public void ClearErrors(string propertyName)
        {
            if (this.Errors.ContainsKey(propertyName))
            {
                this.Errors.Remove(propertyName);
                this.OnErrorsChanged(propertyName);
            }
        }
    }
}
