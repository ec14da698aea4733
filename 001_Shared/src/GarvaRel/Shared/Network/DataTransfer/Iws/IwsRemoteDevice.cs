/*
 * Describes a target device; common name and delivery priority serialize as XML attributes, and
 * DeviceType is a public field.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{

	public class RemoteDevice
	{
		[XmlAttribute("commonname")]
		public string CommonName { get; set; }

		[XmlAttribute("deliveryPriority")]
		public string DeliveryPriority { get; set; }

		public DeviceType DeviceType;
	}
}
