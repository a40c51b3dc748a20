/*
 * Picks the button-bar template for the current wizard state from the button interface its view
 * model implements. Each interface maps to a resource key that is looked up through the container
 * element. A non-StateViewModel item or a non-FrameworkElement container gets null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.TemplateSelectors
{
    public class ButtonBarTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is FrameworkElement element) || item == null || !(item is StateViewModel)) return null;

            var viewModel = item as StateViewModel;

            // Checks run in this order and the first match wins, so a view model implementing
            // several button interfaces gets the earliest one listed.
            if (viewModel is IButtonsInstallCancel)
                return element.FindResource("ButtonsInstallCancel") as DataTemplate;
            if (viewModel is IButtonsExitRetry)
                return element.FindResource("ButtonsExitRetry") as DataTemplate;
            if (viewModel is IButtonsNextBackCancel)
                return element.FindResource("ButtonsNextBackCancel") as DataTemplate;
            if (viewModel is IButtonsRunSkip)
                return element.FindResource("ButtonsRunSkip") as DataTemplate;
            if (viewModel is IButtonsExit)
                return element.FindResource("ButtonsExit") as DataTemplate;
            if (viewModel is IButtonsRetryCancel)
                return element.FindResource("ButtonsRetryCancel") as DataTemplate;
            if (viewModel is IButtonsModifyMigrations)
                return element.FindResource("ButtonsModifyMigrations") as DataTemplate;
            if (viewModel is IButtonsUpgrade)
                return element.FindResource("ButtonsUpgrade") as DataTemplate;
            if (viewModel is IButtonsNextCancel)
                return element.FindResource("ButtonsNextCancel") as DataTemplate;

            // A StateViewModel that implements none of these interfaces is rejected here rather
            // than shown without buttons.
            throw new ArgumentOutOfRangeException(nameof(item));
        }
    }
}
