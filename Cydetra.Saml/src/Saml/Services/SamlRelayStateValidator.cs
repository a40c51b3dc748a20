/*
 * Accepts a relay state only if it is non-null and present in the known values, using the
 * collection's own Contains comparison.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services
{
    public class SamlRelayStateValidator : ISamlRelayStateValidator
    {
        public Task<bool> Validate(string relayState, ICollection<string> knownValues)
        {
            if (relayState == null || knownValues == null)
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(knownValues.Contains(relayState));
        }
    }
}
