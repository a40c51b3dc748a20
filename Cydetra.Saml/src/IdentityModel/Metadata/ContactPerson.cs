/*
 * Holds one contact entry for entity metadata: a contact type, optional name and company strings,
 * and email and telephone lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class ContactPerson
    {
        /// <summary>
        /// Both lists are created empty with the object and have no setter, so they are never null
        /// and callers add to them rather than replace them.
        /// </summary>
        public ICollection<string> EmailAddresses { get; } = new Collection<string>();
        public ICollection<string> TelephoneNumbers { get; } = new Collection<string>();
        public ContactType Type { get; set; }
        public string Company { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }

        public ContactPerson()
        {
        }

        public ContactPerson(ContactType type)
        {
            Type = type;
        }
    }
}
