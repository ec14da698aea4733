/*
 * Target kinds: Base, Specified or Detailed.
 */
namespace GarvaRel.Shared.ViewModel.PublishAlert
{
    public enum TargetType
    {
        Base,
        Specified,
        Detailed
    }
}
