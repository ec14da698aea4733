/*
 * Maps the token response's snake_case JSON keys onto properties.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.AO
{
	public class APIUserAuthenticationModel
	{
		[JsonProperty(PropertyName = "access_token")]
		public string AccessToken { get; set; }
		[JsonProperty(PropertyName = "expires_in")]
		public int ExpiresIn { get; set; }
		[JsonProperty(PropertyName = "token_type")]
		public string TokenType { get; set; }
		[JsonProperty(PropertyName = "refresh_token")]
		public string RefreshToken { get; set; }
		/// <summary>
		/// Has no JsonProperty, so it uses its own name as the JSON key.
		/// </summary>
		public APIAccessTokenDetails AccessTokenDetails { get; set; }
	}
}
