// Stand-in for Windows Installer's marker on the methods an MSI may call as custom actions.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Marks a public static method as a custom action the installer may call by its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class CustomActionAttribute : Attribute
    {
    }
}
