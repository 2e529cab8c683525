/*
 * Keeps a short, sorted list of smart pairing history entries in memory and mirrors it to an XML
 * file in the user's app-data folder. Each entry holds an address, a device name, credentials and
 * a last-connected time. One shared instance reads the file once when it is built. Each change
 * edits the backing list, rewrites the whole file through SaveSmartPairingHistory, then raises
 * SmartPairingHistoryChanged. The XmlDocument and its root element persist between saves, so each
 * save clears and refills the same root. Lookups return clones, while the device-name update
 * returns the stored entry itself.
 */
namespace RealPresenceDesktop.Model.SmartPairing
{
    using RealPresenceDesktop;
    using RealPresenceDesktop.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Xml;

    public class SmartPairingHistoryManager : ISmartPairingHistoryManager
    {
        /// <summary>
        /// AddHistoryItem drops at most one entry per add, so the cap only holds when the list
        /// starts at five or fewer; a loaded file with seven entries stays at seven after an add.
        /// </summary>
        private const int MAX_ITEM_COUNT = 5;
        private EventHandler smartPairingHistoryChanged;
        /// <summary>
        /// The quoted colons make them literal, so saved timestamps always use ':' whatever the
        /// culture's time separator is; the load path's ParseExact expects this same pattern.
        /// </summary>
        private string dateTimeFormator = "yyyy-MM-dd HH':'mm':'ss";
        private XmlDocument doc = new XmlDocument();
        /// <summary>
        /// The document element, kept after loading or after the first save so later saves reuse
        /// it; it is null until a file with a root has been read or a save has run.
        /// </summary>
        private XmlNode root;
        private static SmartPairingHistoryManager _sharedInstance;
        /// <summary>
        /// Path.Combine with a single element just returns that string, so the path is the app-data
        /// path with the file name appended.
        /// </summary>
        private string smartPairingHistoryFile = Path.Combine(new string[] { Application.Current.GetUserAppDataPath() + @"\PPCIPHistory.xml" });
        /// <summary>
        /// Backing store for the history; the public property hands out sorted copies of it rather
        /// than this list.
        /// </summary>
        private List<SmartPairingHistoryItem> _smartPairingHistories;
        public event EventHandler SmartPairingHistoryChanged
        {
            // Lock-free subscribe: build the combined delegate from a snapshot and swap it in with
            // CompareExchange, retrying if another thread changed the field in between.
            add
            {
                EventHandler comparand = this.smartPairingHistoryChanged;
                EventHandler handler2;
                do
                {
                    handler2 = comparand;
                    EventHandler handler3 = (EventHandler) Delegate.Combine(handler2, value);
                    comparand = Interlocked.CompareExchange<EventHandler>(ref this.smartPairingHistoryChanged, handler3, handler2);
                }
                while (comparand != handler2);
            }
            // Same compare-and-swap retry loop as add, using Delegate.Remove.
            remove
            {
                EventHandler comparand = this.smartPairingHistoryChanged;
                EventHandler handler2;
                do
                {
                    handler2 = comparand;
                    EventHandler handler3 = (EventHandler) Delegate.Remove(handler2, value);
                    comparand = Interlocked.CompareExchange<EventHandler>(ref this.smartPairingHistoryChanged, handler3, handler2);
                }
                while (comparand != handler2);
            }
        }

        private SmartPairingHistoryManager()
        {
            // Without a resolver the document does not fetch external resources referenced by the
            // loaded XML.
            this.doc.XmlResolver = null;
            // Goes through the setter, which copies and sorts the loaded entries; no handler can
            // be attached yet, so the event raised there reaches nobody.
            this.SmartPairingHistories = this.GetSmartPairingHistory();
        }

        /// <summary>
        /// Creates the manager on first call and returns that same instance afterwards.
        /// </summary>
        public static SmartPairingHistoryManager SharedInstance()
        {
            if (_sharedInstance == null)
            {
                _sharedInstance = new SmartPairingHistoryManager();
            }
            return _sharedInstance;
        }

        public void AddHistoryItem(SmartPairingHistoryItem historyItem)
        {
            this._smartPairingHistories.Add(historyItem);
            // Sorting relies on the item type's own comparison; after sorting, the entry that
            // sorts last is the one trimmed when the count exceeds the cap, and that may be the
            // new item.
            this._smartPairingHistories.Sort();
            if (this._smartPairingHistories.Count > MAX_ITEM_COUNT)
            {
                this._smartPairingHistories.RemoveAt(this._smartPairingHistories.Count - 1);
            }
            this.SaveSmartPairingHistory();
            if (this.smartPairingHistoryChanged != null)
            {
                this.smartPairingHistoryChanged(this, new EventArgs());
            }
        }

        public void RemoveHistoryItem(SmartPairingHistoryItem historyItem)
        {
            SmartPairingHistoryItem item = null;
            // Matches on Address only, so any other fields of the argument are ignored; the file
            // is saved and the event raised even when nothing matched.
            foreach (SmartPairingHistoryItem item2 in this.SmartPairingHistories)
            {
                if (item2.Address == historyItem.Address)
                {
                    item = item2;
                    break;
                }
            }
            if (item != null)
            {
                this._smartPairingHistories.Remove(item);
            }
            this.SaveSmartPairingHistory();
            if (this.smartPairingHistoryChanged != null)
            {
                this.smartPairingHistoryChanged(this, new EventArgs());
            }
        }

        public void RemoveAllHistoryItem()
        {
            this._smartPairingHistories.Clear();
            this.SaveSmartPairingHistory();
            if (this.smartPairingHistoryChanged != null)
            {
                this.smartPairingHistoryChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns a clone so callers cannot change the stored entry; returns null when no address
        /// matches.
        /// </summary>
        public SmartPairingHistoryItem FindHistoryItemByAddress(string address)
        {
            SmartPairingHistoryItem item = null;
            foreach (SmartPairingHistoryItem item2 in this.SmartPairingHistories)
            {
                if (item2.Address == address)
                {
                    item = item2;
                    break;
                }
            }
            if (item != null)
            {
                return item.Clone();
            }
            return item;
        }

        /// <summary>
        /// Walks the backing list directly and clones each match; an unmatched name gives an empty
        /// list, not null.
        /// </summary>
        public List<SmartPairingHistoryItem> FindHistoryItemByDeviceName(string deviceName)
        {
            List<SmartPairingHistoryItem> list = new List<SmartPairingHistoryItem>();
            foreach (SmartPairingHistoryItem item in this._smartPairingHistories)
            {
                if (item.DeviceName == deviceName)
                {
                    list.Add(item.Clone());
                }
            }
            return list;
        }

        public SmartPairingHistoryItem UpdateHistoryItemDeviceNameByAddress(string deviceName, string address)
        {
            SmartPairingHistoryItem item = null;
            // The property returns a new collection, but it holds the same item objects, so
            // setting DeviceName on the match changes the stored entry.
            foreach (SmartPairingHistoryItem item2 in this.SmartPairingHistories)
            {
                if (item2.Address == address)
                {
                    item = item2;
                    break;
                }
            }
            if (item != null)
            {
                item.DeviceName = deviceName;
                this.SaveSmartPairingHistory();
            }
            else
            {
                // An unknown address creates a new entry with only address and name set;
                // AddHistoryItem saves it, may trim it if it sorts last, and raises the event
                // itself.
                item = new SmartPairingHistoryItem();
                item.Address = address;
                item.DeviceName = deviceName;
                this.AddHistoryItem(item);
            }
            // In the new-entry path this is a second notification after the one AddHistoryItem
            // already raised.
            if (this.smartPairingHistoryChanged != null)
            {
                this.smartPairingHistoryChanged(this, new EventArgs());
            }
            // Unlike the Find methods, this returns the stored instance (or the new one), not a
            // clone.
            return item;
        }

        private ObservableCollection<SmartPairingHistoryItem> GetSmartPairingHistory()
        {
            List<SmartPairingHistoryItem> list = new List<SmartPairingHistoryItem>();
            try
            {
                // A missing file yields an empty history and leaves root null, so the first save
                // creates a fresh document element.
                if (!File.Exists(this.smartPairingHistoryFile))
                {
                    return new ObservableCollection<SmartPairingHistoryItem>(list);
                }
                this.doc.Load(this.smartPairingHistoryFile);
            }
            catch (Exception)
            {
                // Second attempt reads the file as UTF-8 through a StreamReader; if that also
                // fails the history starts empty.
                try
                {
                    using (StreamReader input = new StreamReader(this.smartPairingHistoryFile, Encoding.UTF8))
                    {
                        this.doc.Load(input);
                    }
                }
                catch (Exception)
                {
                    return new ObservableCollection<SmartPairingHistoryItem>(list);
                }
            }
            this.root = this.doc.DocumentElement;
            if (this.root != null)
            {
                // Only direct children with this exact element name are read;
                // SaveSmartPairingHistory writes the same name, so saved files load back.
                XmlNodeList list2 = this.root.SelectNodes("PPCIPHistroyItem");
                // Index of the current node, used to give timestamps that cannot be parsed
                // distinct fallback times.
                int num = 0;
                DateTime now = DateTime.Now;
                foreach (XmlNode node in list2)
                {
                    SmartPairingHistoryItem item = new SmartPairingHistoryItem();
                    // Attributes with other names are ignored, and any field without an attribute
                    // keeps the item's default value.
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        switch (attribute.Name)
                        {
                            case "Address":
                                item.Address = attribute.Value;
                                break;

                            case "DeviceName":
                                item.DeviceName = attribute.Value;
                                break;

                            case "Username":
                                item.Username = attribute.Value;
                                break;

                            case "PPCIPPassword":
                                item.PPCIPPassword = attribute.Value;
                                break;

                            case "RoomControlPassword":
                                item.RoomControlPassword = attribute.Value;
                                break;

                            case "TimeStamp":
                                try
                                {
                                    // First try a culture-dependent parse, then the fixed save
                                    // format.
                                    item.LastConnectedTime = DateTime.Parse(attribute.Value);
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        item.LastConnectedTime = DateTime.ParseExact(attribute.Value, this.dateTimeFormator, null);
                                    }
                                    catch (Exception)
                                    {
                                        // Falls back to now minus the node index in minutes. For
                                        // example, the third node (num 2) gets now minus two
                                        // minutes, so fallback entries keep file order as times
                                        // descending from the present.
                                        item.LastConnectedTime = now.AddMinutes((double) -num);
                                    }
                                }
                                break;
                        }
                    }
                    list.Add(item);
                    num++;
                }
            }
            return new ObservableCollection<SmartPairingHistoryItem>(list);
        }

        private void SaveSmartPairingHistory()
        {
            if (this.root != null)
            {
                // RemoveAll clears the root's children and attributes, so the file is fully
                // rewritten from the list each time.
                this.root.RemoveAll();
            }
            else
            {
                // Used when no file was loaded; creates the document element that later saves
                // reuse.
                this.root = this.doc.CreateNode(XmlNodeType.Element, "ArrayOfPPCIPHistoryItem", null);
                this.doc.AppendChild(this.root);
            }
            // Reads through the property, so the list is sorted first and the file order matches
            // the sorted order.
            foreach (SmartPairingHistoryItem item in this.SmartPairingHistories)
            {
                XmlNode newChild = this.doc.CreateNode(XmlNodeType.Element, "PPCIPHistroyItem", null);
                // Null or empty strings are left out instead of written as empty attributes; on
                // load a missing attribute leaves that field at its default.
                if (!string.IsNullOrEmpty(item.Address))
                {
                    XmlAttribute node = this.doc.CreateAttribute("Address");
                    node.Value = item.Address;
                    newChild.Attributes.Append(node);
                }
                if (!string.IsNullOrEmpty(item.DeviceName))
                {
                    XmlAttribute attribute2 = this.doc.CreateAttribute("DeviceName");
                    attribute2.Value = item.DeviceName;
                    newChild.Attributes.Append(attribute2);
                }
                if (!string.IsNullOrEmpty(item.Username))
                {
                    XmlAttribute attribute3 = this.doc.CreateAttribute("Username");
                    attribute3.Value = item.Username;
                    newChild.Attributes.Append(attribute3);
                }
                if (!string.IsNullOrEmpty(item.PPCIPPassword))
                {
                    XmlAttribute attribute4 = this.doc.CreateAttribute("PPCIPPassword");
                    attribute4.Value = item.PPCIPPassword;
                    newChild.Attributes.Append(attribute4);
                }
                if (!string.IsNullOrEmpty(item.RoomControlPassword))
                {
                    XmlAttribute attribute5 = this.doc.CreateAttribute("RoomControlPassword");
                    attribute5.Value = item.RoomControlPassword;
                    newChild.Attributes.Append(attribute5);
                }
                // The timestamp is always written, in the fixed format that the load path's
                // ParseExact accepts.
                XmlAttribute attribute = this.doc.CreateAttribute("TimeStamp");
                attribute.Value = item.LastConnectedTime.ToString(this.dateTimeFormator);
                newChild.Attributes.Append(attribute);
                this.root.AppendChild(newChild);
            }
            // The whole document overwrites the file; errors from Save are not caught here and
            // reach the caller of the mutating method.
            this.doc.Save(this.smartPairingHistoryFile);
        }

        public ObservableCollection<SmartPairingHistoryItem> SmartPairingHistories
        {
            get
            {
                // Sorts the backing list in place as a side effect, then returns a fresh
                // collection, so adding to or removing from the result does not change the stored
                // history.
                this._smartPairingHistories.Sort();
                return new ObservableCollection<SmartPairingHistoryItem>(this._smartPairingHistories);
            }
            set
            {
                // Copies the given collection into a new list, so later changes to the caller's
                // collection do not affect the stored history.
                this._smartPairingHistories = value.ToList<SmartPairingHistoryItem>();
                this._smartPairingHistories.Sort();
                if (this.smartPairingHistoryChanged != null)
                {
                    this.smartPairingHistoryChanged(this, new EventArgs());
                }
            }
        }
    }
}
