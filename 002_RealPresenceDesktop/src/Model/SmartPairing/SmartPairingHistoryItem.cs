/*
 * Records a past pairing with a device. It supplies two lines of display text, sorts newest first
 * by LastConnectedTime and can copy itself.
 */
using System;

namespace RealPresenceDesktop.Model.SmartPairing
{
    public class SmartPairingHistoryItem : IComparable
    {
        public string Address { get; set; }
        public string DeviceName { get; set; }
        public string Username { get; set; }
        public string PPCIPPassword { get; set; }
        public string RoomControlPassword { get; set; }
        public DateTime LastConnectedTime { get; set; }

        /// <summary>
        /// Shows the device name when there is one, otherwise the address.
        /// </summary>
        public string FirstLineText
        {
            get { return string.IsNullOrEmpty(DeviceName) ? Address : DeviceName; }
        }

        /// <summary>
        /// Shows the address only when the first line shows the name, so the address is never shown
        /// twice.
        /// </summary>
        public string SecondLineText
        {
            get { return string.IsNullOrEmpty(DeviceName) ? string.Empty : Address; }
        }

        public override string ToString()
        {
            return Address;
        }

        /// <summary>
        /// Compares the other item's time with this one, which reverses the usual order. If this
        /// item is from 10:00 and the other from 9:00, the result is negative, so a sort puts the
        /// newest first.
        /// </summary>
        public int CompareTo(object obj)
        {
            SmartPairingHistoryItem item = obj as SmartPairingHistoryItem;
            return item.LastConnectedTime.CompareTo(LastConnectedTime);
        }

        /// <summary>
        /// Copies every property. All of them are strings or a DateTime, so changing the copy's
        /// properties leaves the original unchanged.
        /// </summary>
        public SmartPairingHistoryItem Clone()
        {
            return new SmartPairingHistoryItem
            {
                Address = this.Address,
                DeviceName = this.DeviceName,
                Username = this.Username,
                PPCIPPassword = this.PPCIPPassword,
                RoomControlPassword = this.RoomControlPassword,
                LastConnectedTime = this.LastConnectedTime
            };
        }
    }
}
