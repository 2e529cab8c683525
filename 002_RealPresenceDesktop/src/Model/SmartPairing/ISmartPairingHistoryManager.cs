/*
 * Keeps pairing history items in an observable collection and lets callers add, remove or clear
 * them and look them up by address or device name, raising an event on changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RealPresenceDesktop.Model.SmartPairing
{
    internal interface ISmartPairingHistoryManager
    {
        event EventHandler SmartPairingHistoryChanged;

        ObservableCollection<SmartPairingHistoryItem> SmartPairingHistories { get; }

        void AddHistoryItem(SmartPairingHistoryItem historyItem);

        void RemoveHistoryItem(SmartPairingHistoryItem historyItem);
        
        void RemoveAllHistoryItem();

        SmartPairingHistoryItem FindHistoryItemByAddress(string address);

        /// <summary>
        /// Returns a list, so several items can match one device name, while the address lookup
        /// yields a single item.
        /// </summary>
        List<SmartPairingHistoryItem> FindHistoryItemByDeviceName(string deviceName);

        SmartPairingHistoryItem UpdateHistoryItemDeviceNameByAddress(string deviceName, string address);
    }
}
