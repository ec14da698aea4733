/*
 * Holds a person's first and last name; each setter passes the value through SafeTrim, so the
 * getters return the trimmed form of what was assigned.
 */
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Model.Ssa
{
    public class SsaWho
    {
        string firstName;
        /// <summary>
        /// First name
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value.SafeTrim(); }
        }

        string lastName;
        /// <summary>
        /// Last name
        /// </summary>
        public string LastName
        {
            get { return lastName; }
            set { lastName = value.SafeTrim(); }
        }
    }
}
