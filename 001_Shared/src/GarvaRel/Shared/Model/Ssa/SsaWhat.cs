using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Model.Ssa
{
    public class SsaWhat
    {
        string title;
        /// <summary>
        /// Title of SSA message
        /// </summary>
        public string Title
        {
            get { return title; }
            // The value is stored through SafeTrim, so the value read back can differ from the one
            // assigned.
            set { title = value.SafeTrim(); }
        }

        string body;
        /// <summary>
        /// Body of SSA message
        /// </summary>
        public string Body
        {
            get { return body; }
            set { body = value.SafeTrim(); }
        }
    }
}
