/*
 * Stores a build date, given as a day/month/year string, as an attribute and reads it back from a
 * type's assembly. A badly formed string raises BuildTimeStampException, and an assembly without
 * the attribute raises MissingBuildTimeStampException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Cydetra.DynamicAuthenticationProviders
{
    internal class BuildTimeStampAttribute : Attribute
    {
        private const string expectedDateFormat = "dd/MM/yyyy";
        public BuildTimeStampAttribute(string timeStamp)
        {
            if (timeStamp is null)
            {
                throw new ArgumentNullException(nameof(timeStamp));
            }

            try
            {
                // ParseExact with the invariant culture needs two-digit day and month and a
                // four-digit year, so a day written without its leading zero is rejected.
                Stamp = DateTime.ParseExact(timeStamp, expectedDateFormat, CultureInfo.InvariantCulture);
            }
            catch
            {
                throw new BuildTimeStampException(timeStamp + " is not in the form of dd/MM/yyyy ");
            }
        }

        public DateTime Stamp;

        public static DateTime GetBuildTimeStamp(Type component)
        {
            // Only the first attribute found is used; when none is present the null-conditional
            // yields null.
            DateTime? ret = component.Assembly.GetCustomAttributes<BuildTimeStampAttribute>().FirstOrDefault()?.Stamp;
            if (ret is null)
            {
                throw new MissingBuildTimeStampException();
            }

            return (DateTime)ret;
        }
    }
}
