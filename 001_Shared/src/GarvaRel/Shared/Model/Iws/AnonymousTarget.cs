/*
 * Declares a class with no members beyond an empty constructor.
 */
namespace GarvaRel.Shared.Model.Iws
{
	public class AnonymousTarget
	{
		public AnonymousTarget()
		{
		}
	}
}
