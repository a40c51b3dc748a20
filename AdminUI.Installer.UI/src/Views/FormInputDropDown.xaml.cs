/*
 * A labelled drop-down form field whose title, subtitle, selected content, visibility rule and
 * item list are WPF dependency properties. The XAML binds to these properties, and each one has a
 * visible placeholder default, so an unbound field shows "No Title", "No Sub Title" or "No
 * Content".
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views
{
    public partial class FormInputDropDown : UserControl
    {
        public FormInputDropDown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the name FieldTile, the CLR wrapper below, so XAML attributes and
        /// bindings must use FieldTile, not FieldTitle.
        /// </summary>
        public static readonly DependencyProperty FieldTitleProperty =
            DependencyProperty.Register(
                nameof(FieldTile),
                typeof(string),
                typeof(FormInputDropDown),
                new PropertyMetadata("No Title"));

        public static readonly DependencyProperty FieldSubTitleProperty =
            DependencyProperty.Register(
                nameof(FieldSubTitle),
                typeof(string),
                typeof(FormInputDropDown),
                new PropertyMetadata("No Sub Title"));

        public static readonly DependencyProperty FieldContentProperty =
            DependencyProperty.Register(
                nameof(FieldContent),
                typeof(string),
                typeof(FormInputDropDown),
                new PropertyMetadata(
                    "No Content"));

        /// <summary>
        /// Defaults to true, so the field is treated as displayable unless a binding says
        /// otherwise.
        /// </summary>
        public static readonly DependencyProperty DisplayRuleProperty =
            DependencyProperty.Register(
                nameof(DisplayRule),
                typeof(bool),
                typeof(FormInputDropDown),
                new PropertyMetadata(
                    true));

        /// <summary>
        /// Without a binding the list starts as an empty collection.
        /// </summary>
        public static readonly DependencyProperty DropDownItemsProperty =
            DependencyProperty.Register(
                nameof(DropDownItems),
                typeof(ObservableCollection<string>),
                typeof(FormInputDropDown),
                new PropertyMetadata(
                    new ObservableCollection<string>()));

        /// <summary>
        /// The wrappers below only forward to GetValue and SetValue. WPF bindings and XAML set the
        /// dependency properties directly, so any logic added to these setters would not run for
        /// bound values.
        /// </summary>
        public string FieldSubTitle
        {
            get => (string) GetValue(FieldSubTitleProperty);
            set => SetValue(FieldSubTitleProperty, value);
        }

        public string FieldContent
        {
            get => (string) GetValue(FieldContentProperty);
            set => SetValue(FieldContentProperty, value);
        }

        public string FieldTile
        {
            get => (string) GetValue(FieldTitleProperty);
            set => SetValue(FieldTitleProperty, value);
        }

        public bool DisplayRule
        {
            get => (bool) GetValue(DisplayRuleProperty);
            set => SetValue(DisplayRuleProperty, value);
        }

        public ObservableCollection<string> DropDownItems
        {
            get => (ObservableCollection<string>) GetValue(DropDownItemsProperty);
            set => SetValue(DropDownItemsProperty, value);
        }
    }
}
