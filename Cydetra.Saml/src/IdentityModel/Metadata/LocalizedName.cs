/*
 * A name string paired with its language. Both are set once in the constructor.
 */
using System.Globalization;

namespace Cydetra.IdentityModel.Metadata
{
    public class LocalizedName : LocalizedEntry
    {
        public string Name { get; }

        public LocalizedName(string name, CultureInfo language) : base(language)
        {
            Name = name;
        }
    }
}
