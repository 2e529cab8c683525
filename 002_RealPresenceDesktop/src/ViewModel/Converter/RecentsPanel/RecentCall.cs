/*
 * Holds one entry for the recents panel: the constructor fills every field in one call, and each
 * property reads or replaces one field. The setters only store the new value; this class does not
 * itself notify bound views of the change.
 */
using System;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Model.CallHistory;

namespace RealPresenceDesktop.ViewModel.Converter.RecentsPanel
{
    public class RecentCall : ViewModelBase
    {
        /// <summary>
        /// recent call item, its components and type
        /// </summary>
        public RecentCall(CallDirection direction, string name, string displayAddr, int num, DateTime time, CallType type, AddressInfos addresses)
        {
            // Each argument is stored exactly as given, with no null or range checks, so a null
            // name or address set reaches the properties unchanged.
            this.direction = direction;
            this.name = name;
            this.displayAddr = displayAddr;
            this.num = num;
            this.time = time;
            this.type = type;
            this.addresses = addresses;
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        public string DisplayAddr
        {
            get { return this.displayAddr; }
            set { this.displayAddr = value; }
        }
        /// <summary>
        /// Kept as passed in; this class never counts, increments or bounds it.
        /// </summary>
        public int Num
        {
            get { return this.num; }
            set { this.num = value; }
        }
        /// <summary>
        /// Stored as given; its Kind is not converted to local or universal time here.
        /// </summary>
        public DateTime Time
        {
            get { return this.time; }
            set { this.time = value; }
        }
        public CallDirection Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }
        public CallType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }
        public AddressInfos Addresses
        {
            get { return this.addresses; }
            set { this.addresses = value; }
        }

        /// <summary>
        /// Backing fields are written only by the constructor and the matching setters.
        /// </summary>
        private CallDirection direction;
        private string name;
        private string displayAddr;
        private int num;
        private DateTime time;
        private CallType type;
        private AddressInfos addresses;
    }
}
