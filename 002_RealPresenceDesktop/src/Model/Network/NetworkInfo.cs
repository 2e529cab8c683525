/*
 * Holds one network interface's ID, interface name, IP address, type and signal strength, and
 * compares two instances field by field.
 */
using System;
using System.Net.NetworkInformation;

namespace RealPresenceDesktop.Model.Network
{
    public class NetworkInfo
    {
        private string _id;
        public string ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        private string _interfaceName;
        public string InterfaceName
        {
            get { return this._interfaceName; }
            set { this._interfaceName = value; }
        }

        private string _ipAddress;
        public string IpAddress
        {
            get { return this._ipAddress; }
            set { this._ipAddress = value; }
        }

        private uint _signalStregth;
        public uint SignalStregth
        {
            get { return this._signalStregth; }
            set { this._signalStregth = value; }
        }

        private NetWorkType _type;
        public NetWorkType Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        /// <summary>
        /// This constructor leaves ID, InterfaceName and IpAddress null, so such an instance must
        /// have them set before Equals is called on it.
        /// </summary>
        public NetworkInfo()
        {
            Type = NetWorkType.Unknown;
            SignalStregth = 0;
        }

        public NetworkInfo(string id, string interfaceName, string ipAddress, NetWorkType type, uint signalStrength = 0)
        {
            ID = id;
            InterfaceName = interfaceName;
            IpAddress = ipAddress;
            Type = type;
            SignalStregth = signalStrength;
        }

        /// <summary>
        /// This is an overload, not an override of Equals(object), so == and hash-based collections
        /// still compare references.
        /// </summary>
        public bool Equals(NetworkInfo right)
        {
            if (right == null)
            {
                return false;
            }
            else
            {
                // String.Equals is ordinal and case-sensitive, so IDs "eth0" and "ETH0" differ. A
                // null field on right only yields false, but a null field on this instance throws.
                // SignalStregth is compared too, so the same interface at another strength is
                // unequal.
                if (this.ID.Equals(right.ID)
                    && this.InterfaceName.Equals(right.InterfaceName)
                    && this.IpAddress.Equals(right.IpAddress)
                    && this.Type == right.Type
                    && this.SignalStregth == right.SignalStregth)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
