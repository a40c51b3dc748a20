/*
 * Picks the help panel template for the current wizard state by matching its concrete view model
 * type to a resource key. The lookup goes through the container element. Non-StateViewModel items
 * get null.
 */
using System.Windows;
using System.Windows.Controls;
using AdminUI.Installer.UI.Views;

namespace AdminUI.Installer.UI.TemplateSelectors
{
    public class HelpTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is FrameworkElement element) || item == null || !(item is StateViewModel)) return null;

            var viewModel = item as StateViewModel;

            // An is-check also matches subclasses, and the first match in this order wins, so a
            // new view model derived from one of these types shows that type's help.
            if (viewModel is Views.MissingSystemRequirements.MissingSystemRequirementsViewModel)
                return element.FindResource("MissingRequirementsHelp") as DataTemplate;
            if (viewModel is Views.Install.InstallSelectionViewModel)
                return element.FindResource("InstallHelp") as DataTemplate;
            if (viewModel is Views.Locations.LocationsViewModel)
                return element.FindResource("LocationsHelp") as DataTemplate;
            if (viewModel is Views.LicenseKey.LicenseKeyViewModel)
                return element.FindResource("LicenseKeyHelp") as DataTemplate;
            if (viewModel is Views.Config.ConfigViewModel)
                return element.FindResource("ConfigHelp") as DataTemplate;
            if (viewModel is Views.Logging.LoggingViewModel)
                return element.FindResource("LoggingHelp") as DataTemplate;
            if (viewModel is Views.Success.SuccessViewModel)
                return element.FindResource("SuccessHelp") as DataTemplate;
            if (viewModel is Views.Complete.CompleteViewModel)
                return element.FindResource("CompleteHelp") as DataTemplate;
            if (viewModel is Views.Error.ErrorViewModel)
                return element.FindResource("ErrorHelp") as DataTemplate;
            if (viewModel is Views.Migrations.MigrationsViewModel)
                return element.FindResource("MigrationHelp") as DataTemplate;
            if (viewModel is Views.IISSetup.IISSetupViewModel)
                return element.FindResource("IISSetupHelp") as DataTemplate;
            if (viewModel is Views.CertificateSetup.CertificateSetupViewModel)
                return element.FindResource("CertificateSetupHelp") as DataTemplate;
            // Any StateViewModel not listed above, such as the upgrade or uninstall screens, falls
            // back to the NoHelp template rather than failing.
            return element.FindResource("NoHelp") as DataTemplate;
        }
    }
}
