/*
 * Maps an identity record to and from JSON: Newtonsoft.Json binds each property to the snake_case
 * key in its attribute, for example UserClaims to user_claims.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selsavia.Core.Models
{
	public class AppServiceIdentity
	{
		[JsonProperty(PropertyName = "id_token")]
		public string IdToken { get; set; }

		[JsonProperty(PropertyName = "provider_name")]
		public string ProviderName { get; set; }

		[JsonProperty(PropertyName = "user_id")]
		public string UserId { get; set; }

		[JsonProperty(PropertyName = "user_claims")]
		public List<UserClaim> UserClaims { get; set; }
	}
}
