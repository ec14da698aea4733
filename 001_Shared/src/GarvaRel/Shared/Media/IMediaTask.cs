/*
 * An IManagedTask with an int type argument, used for media; it adds no members.
 */
namespace GarvaRel.Shared.Media
{
    public interface IMediaTask : IManagedTask<int>
    {
    }
}
