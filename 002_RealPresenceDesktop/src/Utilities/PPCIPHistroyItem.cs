/*
 * Holds one remembered connection entry (address, device name, user name, two passwords and a time
 * stamp) whose public properties XmlSerializer writes as XML attributes; two read-only properties
 * derive a two-line display from name and address, and ToString yields the address.
 */
using System;
using System.Xml.Serialization;

namespace RealPresenceDesktop.Utilities
{
	#region PPCIPHistroyItem

	[Serializable]
	public class PPCIPHistroyItem
	{
		#region Member Variables and Properties
		private string m_strAddress;
		private string m_strDeviceName;
		private string m_strUsername;
		private string m_strPPCIPPassword;
		private string m_strRoomControlPassword;
		private string m_strTimeStamp;

		[XmlAttribute]
		public string Address
		{
			get { return ( this.m_strAddress ); }
			set { this.m_strAddress = value; }
		}
		[XmlAttribute]
		public string DeviceName
		{
			get { return ( this.m_strDeviceName ); }
			set { this.m_strDeviceName = value; }
		}
		[XmlAttribute]
		public string Username
		{
			get { return ( this.m_strUsername); }
			set { this.m_strUsername = value; }
		}
		[XmlAttribute]
		public string PPCIPPassword
		{
			get { return ( this.m_strPPCIPPassword ); }
			set { this.m_strPPCIPPassword = value; }
		}
		[XmlAttribute]
		public string RoomControlPassword
		{
			get { return ( this.m_strRoomControlPassword ); }
			set { this.m_strRoomControlPassword = value; }
		}
		[XmlAttribute]
		public string TimeStamp
		{
			get { return ( this.m_strTimeStamp ); }
			set { this.m_strTimeStamp = value; }
		}
		#endregion

		#region Read Only Properties
		/// <summary>
		/// XmlSerializer only writes read/write properties, so this getter-only value is recomputed
		/// from the loaded fields rather than stored.
		/// </summary>
		[XmlAttribute]
		public string FirstLineText
		{
			get
			{
				// With DeviceName "Lobby" and Address "A" the lines are "Lobby" and "A"; with a
				// null or empty name they become "A" and "", so the address never shows twice.
				if( string.IsNullOrEmpty( DeviceName ) )
                {
					return Address;
                }
				else
                {
					return DeviceName;
                }
			}
        }
		[XmlAttribute]
		public string SecondLineText
		{
			get
			{
				if( string.IsNullOrEmpty( DeviceName ) )
				{
					return string.Empty;
				}
				else
				{
					return Address;
				}
			}
		}
		#endregion

		#region toString
		/// <summary>
		/// Returns a representative string for the object
		/// </summary>
		/// <returns>The address of the item</returns>
		public override string ToString()
		{
			// Returns null when Address was never set or the loaded XML had no such attribute.
			return ( Address );
		}
		#endregion
	}

	#endregion
}
