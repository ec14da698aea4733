
/*
 * Declares an empty view model class that holds no state and has only a parameterless constructor.
 */
namespace GarvaRel.Shared.ViewModel
{
    public class MediaRowViewModel
    {

        public MediaRowViewModel()
        {

        }
    }
}
