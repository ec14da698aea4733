/*
 * An internal factory whose Create returns an untyped object.
 */
namespace GarvaRel.Shared.Utils
{
    interface IFactory
    {
        object Create();
    }
}
