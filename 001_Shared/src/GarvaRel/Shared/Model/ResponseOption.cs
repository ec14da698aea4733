/*
 * One response option row: Id is the local auto-increment key, RemoteId the server option id, and
 * AlertId the owning Alert's Id.
 */
using SQLite;

namespace GarvaRel.Shared.Model
{
	/// <summary>
	/// Response option attached to alert.
	/// </summary>
	[Table("response_option")]
	public class ResponseOption
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[Indexed]
		public int RemoteId { get; set; }

		[Indexed]
		public int AlertId { get; set; }

		public string Text { get; set; }

		public string CallBridgeNumber { get; set; }
	}
}
