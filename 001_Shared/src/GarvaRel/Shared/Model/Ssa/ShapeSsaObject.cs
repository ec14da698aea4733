/*
 * Shape object whose title and description pass through SafeTrim on assignment. Attachments holds
 * its media entries, and Type is fixed to Shape, so code holding a base SsaObject can switch on
 * Type and cast to this class.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Model.Ssa
{
    public class ShapeSsaObject : SsaObject
    {
        private string title;
        private string description;

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value.SafeTrim();
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value.SafeTrim();
            }
        }

        public List<SsaAttachment> Attachments { get; set; }
        public override SsaObjectType Type
        {
            get { return SsaObjectType.Shape; }
        }
    }
}
