/*
 * Holds descriptive text for one USB device. As a struct it copies by value, and each string field
 * starts out null.
 */
using System;

namespace RealPresenceDesktop.Telstar
{
    public struct USBDeviceInfo
    {
        public String Name;
        public String Caption;
        public String Description;
        public String Manufacturer;
        public String DeviceID;
        public String PNPDeviceID;
        public String ClassGUID;
        public String Service;
    }
}
