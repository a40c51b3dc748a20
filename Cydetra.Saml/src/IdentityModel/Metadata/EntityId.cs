/*
 * Wraps an entity ID string whose length is capped at MaximumLength, which is 1024.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class EntityId
    {
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                // Null is allowed and skips the check. A string of 1024 characters passes and one
                // of 1025 throws. The constructor goes through this setter, so the cap also holds
                // at construction.
                if (value != null && MaximumLength < value.Length)
                {
                    throw new ArgumentException($"Id length must be less than {MaximumLength}", nameof(Id));
                }

                id = value;
            }
        }

        const int MaximumLength = 1024;

        string id;

        public EntityId(string id)
        {
            Id = id;
        }
    }
}
