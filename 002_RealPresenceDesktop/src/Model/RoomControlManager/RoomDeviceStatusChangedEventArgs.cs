/*
 * Carries one room device status change to event handlers as a status kind plus bool, int and
 * string value slots, all settable after construction.
 */
using System;

namespace RealPresenceDesktop.Model.RoomControlManager
{
	#region RoomDeviceStatusChangedEventArgs

	public class RoomDeviceStatusChangedEventArgs : EventArgs
	{
		#region Construction

		#endregion

		#region Fields

		private RoomDeviceStatusType m_type;
		/// <summary>
		/// Any slot the sender never assigns keeps its default here, so a handler reads false, 0 or
		/// null for it.
		/// </summary>
		private bool m_boolValue = false;
		private int m_intValue = 0;
		private string m_stringValue = null;

		#endregion

		#region Properties

		public RoomDeviceStatusType Type
		{
			get { return m_type; }
			set
			{
				// Setting an equal value does nothing more than a plain assignment would, because
				// no notification is raised.
				if( m_type != value )
				{
					m_type = value;
				}
			}
		}

		public bool BoolValue
		{
			get { return m_boolValue; }
			set
			{
				if( m_boolValue != value )
				{
					m_boolValue = value;
				}
			}
		}

		public int IntValue
		{
			get { return m_intValue; }
			set
			{
				if( m_intValue != value )
				{
					m_intValue = value;
				}
			}
		}

		public string StringValue
		{
			get { return m_stringValue; }
			set
			{
				if( m_stringValue != value )
				{
					m_stringValue = value;
				}
			}
		}

		#endregion
	}

	#endregion
}
