/*
 * Plain request data holders that each carry only string properties. The email and org code are
 * carried in the properties named with a Base64 suffix.
 */
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ErrorManagement;

#region Servum Domain
namespace GarvaRel.Shared.Network
{
	internal class RemoteEmailRegistration
	{
		public string email { get; set; }
		public string udid { get; set; }
	}
}
#endregion

#region Discover Domain
namespace GarvaRel.Shared.Network
{
	internal class DiscoverPSSMappedDomain
	{
		public string accessKey { get; set; }
		public string emailAddressBase64 { get; set; }
	}
}
#endregion

#region OrgCode Domain
namespace GarvaRel.Shared.Network
{
	internal class DiscoverPSSViaOrgCode
	{
        public string accessKey { get; set; }
        public string orgCodeBase64 { get; set; }
	}
}
#endregion

#region Verify Domain
namespace GarvaRel.Shared.Network
{
	/// <summary>
	/// Carries the device, the key name and access key, a timestamp, and both the email and org
	/// code identifiers in one payload.
	/// </summary>
	internal class VerifyDevice
	{
		public string deviceType { get; set; }
		public string keyName { get; set; }
		public string accessKey { get; set; }
        public string timestamp { get; set; }
        public string emailAddressBase64 { get; set; }
        public string orgCodeBase64 { get; set; }
	}
}
#endregion
