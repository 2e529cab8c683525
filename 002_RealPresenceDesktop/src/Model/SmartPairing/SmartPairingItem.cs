/*
 * Holds one pairing target: its name, address and signal value.
 */
namespace RealPresenceDesktop.Model.SmartPairing
{
    public class SmartPairingItem
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Signal { get; set; }
    }
}
