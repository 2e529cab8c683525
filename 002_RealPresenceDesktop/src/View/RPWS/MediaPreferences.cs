/*
 * Data contract with four optional string call-rate limits, split by AVC or SVC and by plain or
 * tunnel calls. Each is serialized under its property name and may be left out.
 */
using System.Runtime.Serialization;

namespace RealPresenceDesktop.View.RPWS
{
	[DataContract]
	public class MediaPreferences
	{
        /// <summary>
        /// Rates are kept as strings just as they arrive; nothing here parses them or checks their
        /// range.
        /// </summary>
        private string maxAVCCallRate;
        private string maxSVCCallRate;
        private string maxAVCTunnelCallRate;

        private string maxSVCTunnelCallRate;

        [DataMember(IsRequired = false)]
		public string MaxAVCCallRate
		{
			get
			{
				return this.maxAVCCallRate;
			}
			set
			{
				this.maxAVCCallRate = value;
			}
		}

		[DataMember(IsRequired = false)]
		public string MaxSVCCallRate
		{
			get
			{
				return this.maxSVCCallRate;
			}
			set
			{
				this.maxSVCCallRate = value;
			}
		}

		[DataMember(IsRequired = false)]
		public string MaxAVCTunnelCallRate
		{
			get
			{
				return this.maxAVCTunnelCallRate;
			}
			set
			{
				this.maxAVCTunnelCallRate = value;
			}
		}

		[DataMember(IsRequired = false)]
		public string MaxSVCTunnelCallRate
		{
			get
			{
				return this.maxSVCTunnelCallRate;
			}
			set
			{
				this.maxSVCTunnelCallRate = value;
			}
		}
	}
}
