extern alias ui;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ui::AdminUI.Installer.UI.Views;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    public class StartTests
    {
        private static readonly Assembly Installer = typeof(StateViewModel).Assembly;

        /// <summary>
        /// What Burn's managed host does: read the assembly's name from BootstrapperCore.config
        /// beside it, load it and take the class its attribute names.
        /// </summary>
        [Fact]
        public void BurnFindsTheBootstrapperApplication()
        {
            var config = XDocument.Load(Path.Combine(Path.GetDirectoryName(new Uri(Installer.CodeBase).LocalPath), "BootstrapperCore.config"));
            var assemblyName = (string)config.Root.Element("wix.bootstrapper").Element("host").Attribute("assemblyName");

            var attribute = Assembly.Load(assemblyName).GetCustomAttributesData()
                .Single(a => a.AttributeType == typeof(BootstrapperApplicationAttribute));

            var type = (Type)attribute.ConstructorArguments[0].Value;
            Assert.Equal("AdminUI.Installer.UI.AdminUIBootstrapper", type.FullName);
        }

        /// <summary>
        /// App merges the dictionary with XamlReader, so nothing checks it at build time: the
        /// template selectors' FindResource throws on a missing key, and a step without a template
        /// shows no view.
        /// </summary>
        [Fact]
        public void StyleDictionary_HoldsTheSelectorsKeysAndAViewForEachStep()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            XDocument dictionary;
            using (var stream = Installer.GetManifestResourceStream("AdminUI.Installer.UI.StyleDictionary.xaml"))
            {
                dictionary = XDocument.Load(stream);
            }

            var keys = dictionary.Root.Elements().Select(e => (string)e.Attribute(x + "Key")).Where(k => k != null);
            Assert.Superset(new[]
            {
                "ButtonsInstallCancel", "ButtonsExitRetry", "ButtonsNextBackCancel", "ButtonsRunSkip", "ButtonsExit", "ButtonsRetryCancel",
                "ButtonsModifyMigrations", "ButtonsUpgrade", "ButtonsNextCancel", "StepsHeader", "MainHeader", "MissingRequirementsHelp",
                "InstallHelp", "LocationsHelp", "LicenseKeyHelp", "ConfigHelp", "LoggingHelp", "SuccessHelp", "CompleteHelp", "ErrorHelp",
                "MigrationHelp", "IISSetupHelp", "CertificateSetupHelp", "NoHelp",
            }.ToHashSet(), keys.ToHashSet());

            var templated = dictionary.Root.Elements().Select(e => (string)e.Attribute("DataType")).Where(t => t != null).Select(dataType =>
            {
                var prefixAndName = dataType.Trim('{', '}').Split(' ')[1].Split(':');
                var clrNamespace = dictionary.Root.GetNamespaceOfPrefix(prefixAndName[0]).NamespaceName.Split(';')[0].Substring("clr-namespace:".Length);
                return Installer.GetType(clrNamespace + "." + prefixAndName[1], true);
            });
            Assert.Equal(StateViewModels().OrderBy(t => t.FullName), templated.OrderBy(t => t.FullName));
        }

        private static Type[] StateViewModels()
        {
            Type[] types;
            try
            {
                types = Installer.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Mono has no WPF, so the views themselves do not load here.
                types = e.Types;
            }

            return types.Where(t => t != null && t.Name.EndsWith("ViewModel") && !t.IsAbstract && typeof(StateViewModel).IsAssignableFrom(t)).ToArray();
        }
    }
}
