/*
 * Reports the build date carried by a BuildTimeStampAttribute on the executing assembly, returning
 * false when the attribute is absent.
 */
using System;
using System.Reflection;

namespace Cydetra.DynamicAuthenticationProviders.License
{
    internal class AssemblyBuildDateProvider : IBuildDateProvider
    {
        public bool TryGetBuildDate(out DateTime buildDate)
        {
            // MaxValue stays in buildDate on the false path, so a caller that ignores the result
            // gets a date later than any license window.
            buildDate = DateTime.MaxValue;
            var timestampAttribute = Assembly.GetExecutingAssembly().GetCustomAttribute<BuildTimeStampAttribute>();
            if (timestampAttribute is null)
            {
                return false;
            }

            buildDate = timestampAttribute.Stamp;
            return true;
        }
    }
}
