using GarvaRel.NL.File;
using GarvaRel.NL.Property;
using GarvaRel.NL.Storage;
using GarvaRel.NL.User;

namespace GarvaRel.Shared.ViewModel
{
    public class MediaRowViewModel
    {

        public MediaRowViewModel()
        {

        }
    }
}
