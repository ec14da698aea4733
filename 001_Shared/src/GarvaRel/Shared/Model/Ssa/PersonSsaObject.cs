/*
 * Person object whose first and last names pass through SafeTrim when set. Contacts holds its
 * contact entries, and Type is fixed to Person, so code holding a base SsaObject can switch on
 * Type and cast.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Model.Ssa
{
    public class PersonSsaObject : SsaObject
    {
        private string firstName;
        private string lastName;

        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                firstName = value.SafeTrim();
            }
        }

        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                lastName = value.SafeTrim();
            }
        }

        public List<SsaContact> Contacts { get; set; }

        public override SsaObjectType Type
        {
            get { return SsaObjectType.Person; }
        }
    }
}
