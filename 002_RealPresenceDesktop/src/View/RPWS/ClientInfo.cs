/*
 * Data contract with two optional string values, Windows and MAC. Each is serialized under its
 * property name and may be missing from the payload.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.View.RPWS
{
	[DataContract]
	public class ClientInfo
	{
        private string windows;

        private string mac;

        [DataMember(IsRequired = false)]
		public string Windows
		{
			get
			{
				return this.windows;
			}
			set
			{
				this.windows = value;
			}
		}

		[DataMember(IsRequired = false)]
		public string MAC
		{
			get
			{
				return this.mac;
			}
			set
			{
				this.mac = value;
			}
		}
	}
}
