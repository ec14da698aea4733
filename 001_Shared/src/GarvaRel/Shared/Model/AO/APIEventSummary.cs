/*
 * Holds one status's description, common name and user count.
 */
namespace GarvaRel.Shared.Model.AO
{
	public class APIEventSummary
	{
		public string StatusDescription { get; set; }
		public string CommonName { get; set; }
		public int UsersCount { get; set; }
	}
}
