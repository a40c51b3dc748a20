/*
 * Represents one package row. Name, Description and Id are plain properties, while Uninstall
 * raises the change notification that ModifyInstallViewModel listens for.
 */
namespace AdminUI.Installer.UI.Views.Modify
{
    public class PackageViewModel : BindableViewModel
    {
        private bool uninstall;

        public string Name { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
        public bool Uninstall
        {
            get => uninstall;
            set => SetProperty(ref uninstall, value);
        }
    }
}
