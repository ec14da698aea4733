namespace GarvaRel.Shared.Model
{
	/// <summary>
	/// Person or group who is originator of alert.
	/// </summary>
	public class Recipient
	{
		/// <summary>
		/// Id is held as text, unlike the integer keys of stored models.
		/// </summary>
		public string Id { get; set; }
		public string Name { get; set; }
	}
}
