namespace AdminUI.Installer.UI.Views
{
    /// <summary>
    /// View model of a numbered step: Back and Cancel are always allowed.
    /// </summary>
    public abstract class StepStateViewModel : StateViewModel
    {
        public override bool CanExecuteBack() => true;

        public override bool CanExecuteCancel() => true;
    }
}
