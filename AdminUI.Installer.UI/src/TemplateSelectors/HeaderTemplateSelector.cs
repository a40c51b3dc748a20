/*
 * Shows the steps header for view models that implement IStepInformation and the main header for
 * every other StateViewModel; any other item or container gets null.
 */
using System.Windows;
using System.Windows.Controls;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Header;

namespace AdminUI.Installer.UI.TemplateSelectors
{
    public class HeaderTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is FrameworkElement element) || item == null || !(item is StateViewModel)) return null;

            var viewModel = item as StateViewModel;
            if (viewModel is IStepInformation) return element.FindResource("StepsHeader") as DataTemplate;

            return element.FindResource("MainHeader") as DataTemplate;
        }
    }
}
