/*
 * Same fields as APIAccessTokenDetails, except that Role holds one string instead of a list.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.AO
{
	public class APIAccessTokenDetailsSingleRole
	{
		public int Nbf { get; set; }
		public int Exp { get; set; }
		public string Iss { get; set; }
		public List<string> Aud { get; set; }
		public string ClientId { get; set; }
		public string Sub { get; set; }
		public int AuthTime { get; set; }
		public string Idp { get; set; }
		public string OrgCode { get; set; }
		/// <summary>
		/// Single string, where the other class uses a list of strings.
		/// </summary>
		public string Role { get; set; }
		public List<string> Scope { get; set; }
		public List<string> Amr { get; set; }
	}
}
