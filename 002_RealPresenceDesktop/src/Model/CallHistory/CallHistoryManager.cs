/*
 * Acts as the one access point for call history. It reads group summaries and per-group details
 * from the call-history table, resolves addresses to contact names through the contacts table,
 * clears the history, and forwards change notices from CallHistoryRecorder to its own subscribers.
 * Both tables come from DBManager when the instance is first built.
 */
using System;
using System.Data.SQLite;
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.Model.CallHistory
{
    class CallHistoryManager:ICallHistoryManager
    {
        private static CallHistoryManager _instance = null;
        private ICallHistoryTable _table;
        private IContactsTable _contactsTable;

        /// <summary>
        /// Creates the instance on the first read and returns that same object afterwards. The
        /// first read also runs the constructor's DBManager lookups.
        /// </summary>
        public static ICallHistoryManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CallHistoryManager();
                }
                return _instance;
            }
        }

        // Construct function
        private CallHistoryManager()
        {
            _table = DBManager.Instance.CallHistoryTable;
            _contactsTable = DBManager.Instance.ContactsTable;
        }

        /// <summary>
        /// The explicit add and remove accessors keep subscribers in this private delegate so that
        /// OnCallHistoryChanged can invoke it.
        /// </summary>
        private EventHandler _callHistoryChanged;
        public event EventHandler CallHistoryChanged
        {
            add { _callHistoryChanged += value; }
            remove { _callHistoryChanged -= value; }
        }
        /// <summary>
        /// Start running the call history recording
        /// </summary>
        public void StartCallHistoryRecorder()
        {
            // The handler is attached before Start so that a change reported while the recorder
            // starts still reaches subscribers. Each further call attaches the handler again, and
            // subscribers are then notified once per attachment.
            CallHistoryRecorder.CallHistoryChanged += new EventHandler(OnCallHistoryChanged);
            CallHistoryRecorder.Start();
        }

        /// <summary>
        /// Get detail info of the input group
        /// </summary>
        /// <param name="groupInfo">Group info</param>
        /// <returns>Detail infos</returns>
        public CallHistoryDetailInfo[] GetDetailInfoOfGroup(CallHistoryGroupInfo groupInfo)
        {
            return _table.GetAllDetailInfosInGroup(groupInfo);
        }

        /// <summary>
        /// Get group info
        /// </summary>
        /// <returns>Group info</returns>
        public CallHistoryGroupInfo[] GetGroupInfo()
        {
            return _table.GetAllGroupInfos();
        }

        /// <summary>
        /// Get number of detail infos which belong to the input group info
        /// </summary>
        /// <param name="groupInfo">Group info</param>
        /// <returns>Number</returns>
        public int NumberOfDetailInfoInGroup(CallHistoryGroupInfo groupInfo)
        {
            return _table.CountOfDetailInfosInGroup(groupInfo);
        }

        /// <summary>
        /// Each MapToUser method returns the contacts table's result unchanged and passes
        /// strMappedName by ref so that method can set it.
        /// </summary>
        public bool MapToUserByH323E164(string h323E164,ref string strMappedName)
        {
           return  _contactsTable.MapToUserByH323E164(h323E164, ref strMappedName);
           
        }
        public bool MapToUserByH323Alias(string h323Alias, ref string strMappedName)
        {
            return _contactsTable.MapToUserByH323Alias(h323Alias, ref strMappedName);
        }
        public bool MapToUserByH323Url(string h323Url, ref string strMappedName)
        {
            return _contactsTable.MapToUserByH323Url(h323Url, ref strMappedName);
        }
        public bool MapToUserBySIPUri(string sipUri, ref string strMappedName)
        {
            return _contactsTable.MapToUserBySIPUri(sipUri, ref strMappedName);
        }
        /// <summary>
        /// Delete all
        /// </summary>
        public void DeleteRecord()
        {
            _table.ClearHistory();
        }

        private void OnCallHistoryChanged(object sender, EventArgs e)
        {
            if (_callHistoryChanged != null)
            {
                // Subscribers receive this manager as the sender and a null EventArgs, so they
                // must not read the arguments.
                _callHistoryChanged(this, null);
            }
        }

    }
}
