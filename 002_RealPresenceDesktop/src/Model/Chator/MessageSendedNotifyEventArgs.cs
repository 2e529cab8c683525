/*
 * Event data for a sent chat message: the chat partner's JID and name, send time and text.
 */
using System;

namespace RealPresenceDesktop.Model.Chator
{
	public class MessageSendedNotifyEventArgs : EventArgs
	{
		public MessageSendedNotifyEventArgs(string jid, string name, DateTime sendTime, string message)
		{
			ChatorJID = jid;
			ChatorName = name;
			SendTime = sendTime;
			Message = message;
		}

		/// <summary>
		/// Set only by the constructor; read-only to handlers.
		/// </summary>
		public string ChatorJID { get; private set; }
		public string ChatorName { get; private set; }
		public DateTime SendTime { get; private set; }
		public string Message { get; private set; }
	}
}
