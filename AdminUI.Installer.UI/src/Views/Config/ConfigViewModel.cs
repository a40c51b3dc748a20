/*
 * View model for the database configuration step, step 4, which reads and writes the provider, the
 * connection strings and the target settings on an IConfig state. Its setters push values into the
 * state and re-evaluate commands. It also listens to its own PropertyChanged to refresh the
 * example connection string and the enabled state of the two test buttons. Each test command gets
 * a fresh ObservableAction from the state, assigns it through ConnectionStringTask so its State
 * changes are observed, and then starts it through the state. Validation errors are kept per
 * property in Errors and surfaced through INotifyDataErrorInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Header;
using AdminUI.Installer.UI.Views.Buttons;
using System.Linq;

namespace AdminUI.Installer.UI.Views.Config
{
    public class ConfigViewModel : StepStateViewModel, IButtonsNextBackCancel, IStepInformation, INotifyDataErrorInfo
    {
        readonly IConfig state;
        
        /// <summary>
        /// Backing fields for the two CanClick properties. Both start false and only become true
        /// once a connection string is entered or a test stops running.
        /// </summary>
        bool canClickTestIdentityServer;
        bool canClickTestIdentity;

        public ObservableAction ConnectionStringTask 
        {
            get { return state.TestConnectionStringTask; }
            set 
            { 
                state.TestConnectionStringTask = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
                
                // Subscribing inside the setter is what ties each newly created action to
                // OnTestConnectionStringStateChanged.
                state.TestConnectionStringTask.PropertyChanged += OnTestConnectionStringStateChanged;
            }
        }

        /// <summary>
        /// Assigns the new action through the property before starting it, so the State handler is
        /// attached before the action runs.
        /// </summary>
        async Task OnExecuteTestIdentityServerConnectionString()
        {
            ConnectionStringTask = state.CreateIdentityServerObservable();

            await RunTestConnectionStringTask();
        }

        async Task OnExecuteTestIdentityConnectionString()
        {
            ConnectionStringTask = state.CreateIdentityObservable();

            await RunTestConnectionStringTask();
        }

        async Task RunTestConnectionStringTask()
        {
            await state.StartTestConnectionStringTask();
        }

        public RelayCommand TestIdentityServerConnectionString { get; }
        public RelayCommand TestIdentityConnectionString { get; }

        /// <summary>
        /// Hint text shown for the connection string field. Its initial value equals the SqlServer
        /// and default text chosen in ConfigViewModel_PropertyChanged.
        /// </summary>
        string exampleConnectionString = "Example: Server=localhost,1433;User Id=docker; Password=Welkom1234!;Database=IdentityExpressDb;";

        /// <summary>
        /// Maps a property name to its validation messages. A key exists only while it holds at
        /// least one message, because AddError creates a key and adds to it in the same call, and
        /// ClearErrors removes the whole key.
        /// </summary>
        public Dictionary<string, List<string>> Errors = new Dictionary<string, List<string>>();

        public ConfigViewModel(IConfig state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
            // Listens to its own change notifications, so the property setters drive the example
            // text and the test-button state.
            PropertyChanged += ConfigViewModel_PropertyChanged;

            TestIdentityServerConnectionString = new RelayCommand(async () => await OnExecuteTestIdentityServerConnectionString());
            TestIdentityConnectionString = new RelayCommand(async () => await OnExecuteTestIdentityConnectionString());
        }

        /// <summary>
        /// Reacts only to State changes, and reads the state's current action rather than the
        /// sender. While Running, both test buttons are disabled; in any other state, each button
        /// is re-enabled according to whether its connection string is filled in.
        /// </summary>
        protected void OnTestConnectionStringStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(state.TestConnectionStringTask.State))
            {
                if (state.TestConnectionStringTask.State == ActionState.Running)
                {
                    CanClickTestIdentityConnectionString = false;
                    CanClickTestIdentityServerConnectionString = false;
                }
                else
                {
                    SetTestConnectionStringButtonsCanClickStatus();
                }

                RaiseEvaluateCommands();
            }
        }
        
        public string ExampleConnectionString
        {
            get { return exampleConnectionString; }

            set
            {
                exampleConnectionString = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        /// <summary>
        /// Builds a new collection from the state's provider list on every read, so nothing is
        /// tracked between reads.
        /// </summary>
        public ObservableCollection<string> DataProviders
        {
            get
            {
                return new ObservableCollection<string>(state.DatabaseProviders);
            }
        }

        public string DataProvider
        {
            get { return state.DataProvider; }

            set
            {
                state.DataProvider = value;
                // This notification reaches ConfigViewModel_PropertyChanged, which replaces
                // ExampleConnectionString for the chosen provider.
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        public string IdentityServerConnection
        {
            get { return state.IdentityServerConnection; }

            set
            {
                state.IdentityServerConnection = value;
                OnPropertyChanged();
                // The notification runs first and recomputes the button state; the empty-string
                // error is set afterwards. IdentityConnection has no such check.
                ValidateIdentityServerConnectionString();
                RaiseEvaluateCommands();
            }
        }

        public string IdentityConnection
        {
            get { return state.IdentityConnection; }
            set
            {
                state.IdentityConnection = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        public bool CanClickTestIdentityConnectionString
        {
            get { return canClickTestIdentity; }
            set
            {
                canClickTestIdentity = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        public bool CanClickTestIdentityServerConnectionString
        {
            get { return canClickTestIdentityServer; }
            set
            {
                canClickTestIdentityServer = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }
       
        public bool TargetIdentityServer4
        {
            get { return state.TargetIdentityServer4; }
            set
            {
                state.TargetIdentityServer4 = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        public Visibility HideVersionSelect
        {
            get { return state.HideVersionSelect ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// A DataProvider change picks an example: SqlServer, MySql and PostgreSql each have their
        /// own, and any other value, including null, falls back to the SqlServer text. A change to
        /// either connection string recomputes both test buttons.
        /// </summary>
        void ConfigViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataProvider))
            {
                switch (DataProvider)
                {
                    case "SqlServer":
                        ExampleConnectionString = "Example: Server=localhost,1433;User Id=docker; Password=Welkom1234!;Database=IdentityExpressDb;";
                        break;

                    case "MySql":
                        ExampleConnectionString = "Example: Server=localhost; Port=3306; Uid=docker;Pwd=Welkom1234!;Database=IdentityExpressDb;";
                        break;

                    case "PostgreSql":
                        ExampleConnectionString = "Example: Server=localhost; Port=5432; Uid=postgres;Pwd=Welkom1234!;Database=IdentityExpressDb;";
                        break;

                    default:
                        ExampleConnectionString = "Example: Server=localhost,1433;User Id=docker; Password=Welkom1234!;Database=IdentityExpressDb;";
                        break;
                }
            }

            if (e.PropertyName == nameof(IdentityConnection) || e.PropertyName == nameof(IdentityServerConnection))
            {
                SetTestConnectionStringButtonsCanClickStatus();
            }
        }

        /// <summary>
        /// A button is enabled only when its string is not null or whitespace and no test is
        /// running. With no action assigned yet, the null-conditional gives null, which is not
        /// Running, so a filled-in string enables its button.
        /// </summary>
        public void SetTestConnectionStringButtonsCanClickStatus()
        {
            CanClickTestIdentityConnectionString = !string.IsNullOrWhiteSpace(IdentityConnection) && ConnectionStringTask?.State != ActionState.Running;
            CanClickTestIdentityServerConnectionString = !string.IsNullOrWhiteSpace(IdentityServerConnection) && ConnectionStringTask?.State != ActionState.Running;
        }
       
        /// <summary>
        /// Next depends only on the state's own validation, not on the messages collected in
        /// Errors.
        /// </summary>
        public override bool CanExecuteNext()
        {
            return state.Valid();
        }

        public int StepNumber
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Clears and then re-adds, so IdentityServerConnection holds at most this one message, and
        /// the message is removed once the string has non-whitespace text.
        /// </summary>
        public void ValidateIdentityServerConnectionString()
        {
            ClearErrors("IdentityServerConnection");

            if (string.IsNullOrWhiteSpace(IdentityServerConnection))
            {
                AddError("IdentityServerConnection", "Connection string cannot be empty");
            }
        }

        /// <summary>
        /// A null or empty name, which WPF uses for object-level errors, returns null. So does any
        /// property that has no errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName) && Errors.ContainsKey(propertyName))
            {
                return Errors[propertyName];
            }
            return null;
        }

        public bool HasErrors
        {
            get
            {
                return Errors.Any();
            }
        }

        // This event is raised when errors are added or cleared.
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        // Raises the ErrorsChanged event.
        void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Ignores duplicate messages, and ErrorsChanged fires only when a message is actually
        /// added, so repeating the same failure raises nothing.
        /// </summary>
        public void AddError(string propertyName, string error)
        {
            if (!Errors.ContainsKey(propertyName))
            {
                Errors[propertyName] = new List<string>();
            }

            if (!Errors[propertyName].Contains(error))
            {
                Errors[propertyName].Add(error);

                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Drops every message for the property at once, and fires ErrorsChanged only if there was
        /// an entry to remove.
        /// </summary>
        public void ClearErrors(string propertyName)
        {
            if (Errors.ContainsKey(propertyName))
            {
                Errors.Remove(propertyName);

                OnErrorsChanged(propertyName);
            }
        }
    }
}
