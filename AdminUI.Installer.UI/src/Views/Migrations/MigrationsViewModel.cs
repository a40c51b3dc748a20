/*
 * View model for step 9, which runs the migrations held in the IMigrations state and reflects
 * their progress. It listens to the Tasks collection, attaching a handler to each ObservableAction
 * as it is added and detaching it when it is removed. Each task's State change re-queries Next,
 * Back and Cancel, which stay disabled until every task is Complete or Failed. Once all tasks are
 * finished, the header text changes to "Completed" and the first failed task, if any, is selected.
 * Loaded, called from MigrationsUC, starts the migrations.
 */
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using AdminUI.Installer.UI.Views.Header;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace AdminUI.Installer.UI.Views.Migrations
{
    public class MigrationsViewModel : StepStateViewModel, IStepInformation, IButtonsNextCancel, IModifyViewModel
    {
        private readonly IMigrations state;
        private ObservableAction selectedItem;
        private ObservableCollection<ObservableAction> visibleTasks = new ObservableCollection<ObservableAction>();
        /// <summary>
        /// Shown until every task has finished, when the handler below replaces it with
        /// CompleteText; nothing in this class sets it back.
        /// </summary>
        private string headerSubText = "Please wait.....";
        private const string CompleteText = "Completed";
        private bool canClickMigrate = true;
        private bool canClickTestConnectionStrings = true;

        public int StepNumber { get; } = 9;


        public MigrationsViewModel(IMigrations state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
            // Handlers are attached only through CollectionChanged, so only tasks added to the
            // collection after construction are tracked by this view model.
            state.Tasks.CollectionChanged += TasksOnCollectionChanged;
        }

        private void TasksOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add or remove clears the selection, so a failed task picked earlier is not left
            // selected among a changed list.
            SelectedItem = null;
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var changed = item as ObservableAction;
                    if (changed != null)
                        changed.PropertyChanged += MigrationOnPropertyChanged;
                }
            }

            // Removed tasks are unhooked so their later changes no longer re-query buttons or
            // update the header.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var changed = item as ObservableAction;
                    if (changed != null)
                        changed.PropertyChanged -= MigrationOnPropertyChanged;
                }
            }
        }

        public ObservableCollection<ObservableAction> Tasks => state.Tasks;

        public ObservableCollection<ObservableAction> VisibleTasks
        {
            get => visibleTasks;
            set => this.SetProperty(ref visibleTasks, value);
        }

        public ObservableAction SelectedItem
        {
            get => selectedItem;
            set => this.SetProperty(ref selectedItem, value);
        }

        public bool CanClickMigrate
        {
            get => canClickMigrate;
            set => this.SetProperty(ref canClickMigrate, value);
        }

        public bool CanClickTestConnectionStrings
        {
            get => canClickTestConnectionStrings;
            set => this.SetProperty(ref canClickTestConnectionStrings, value);
        }

        private void MigrationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes re-query the buttons, since the Can methods here depend on task
            // State (Back also on InstallingIDSSample).
            if (e.PropertyName == nameof(ObservableAction.State))
            {
                RaiseEvaluateCommands();
            }

            // Checked on every property change of every tracked task. Example: tasks in Complete,
            // Failed and a running state leave the header unchanged; when the third becomes
            // Complete, the header reads "Completed" and the Failed task is selected.
            if (state.Tasks.All(x => x.State == ActionState.Complete ||
                                    x.State == ActionState.Failed))
            {
                HeaderSubText = CompleteText;
                if (state.Tasks.Any(x => x.State == ActionState.Failed))
                {
                    SelectedItem = state.Tasks.FirstOrDefault(task => task.State == ActionState.Failed);
                }
            }
        }

        public override bool CanExecuteNext()
        {
            // All is true for an empty Tasks collection, so Next is enabled before any task
            // exists.
            return state.Tasks.All(x => x.State == ActionState.Complete || x.State == ActionState.Failed);
        }

        public override bool CanExecuteBack()
        {
            // Back needs the same finished condition and is also held off while
            // state.InstallingIDSSample() is true.
            return state.Tasks.All(x => x.State == ActionState.Complete || x.State == ActionState.Failed) && !state.InstallingIDSSample();
        }

        public override bool CanExecuteCancel()
        {
            return state.Tasks.All(x => x.State == ActionState.Complete || x.State == ActionState.Failed);
        }

        public override void Loaded()
        {
            // Reached through MigrationsUC's DataContextChanged handler, so each binding of this
            // view model calls StartMigrations.
            state.StartMigrations();
        }

        public bool InModifyMode { get; set; }

        public string HeaderSubText
        {
            get => headerSubText;
            set => this.SetProperty(ref headerSubText, value);
        }
    }
}
