/*
 * Events that report whether they have media attached.
 */
namespace GarvaRel.Shared.Model
{
    public interface IEventWithMedia
    {
        bool HasMedia { get; }
    }
}
