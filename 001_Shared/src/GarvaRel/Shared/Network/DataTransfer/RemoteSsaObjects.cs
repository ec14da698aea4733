using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Model.Ssa;

namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteSsaObjects
    {
        private List<SsaObject> ssaObjects;

        // objects of a type the client has no class for are read as null and dropped here
        public List<SsaObject> SsaObjects
        {
            get { return ssaObjects; }
            // A null list stays null. Otherwise a filtered copy is stored, not the list that was
            // passed in.
            set { ssaObjects = value == null ? null : value.Where(o => o != null).ToList(); }
        }
    }
}
