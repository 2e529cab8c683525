/*
 * Keeps directory contacts and their devices in two SQLite tables for each signed-in LDAP user. It
 * answers the lookups the client needs: name search, JID search, reverse lookup from a call
 * address to a user name, and the local, custom and frequent lists. Each public method takes the
 * shared SQLiteDBProvider reader or writer lock, opens its own connection and passes that
 * connection to the private helpers, which never lock anything themselves. LOCAL_DialCount holds a
 * contact's list state: -1 means not local, 0 means local, and above 0 means frequent, with the
 * value as the dial count. setLdapUserName must run before Initialize, because both table names
 * are built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Data;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Apart from its ID, a contact row is identified by its JID, or by its user name when the JID
    /// is empty or "(null)", together with its IsCustom flag. A custom copy and a directory copy of
    /// the same person can therefore exist side by side as two separate rows.
    /// </summary>
    public class SQLiteContactsTable : IContactsTable
    {

        /// <summary>
        /// Selects which pair of tables every query uses. When it is empty, the unsuffixed shared
        /// tables are used. See ContactsTableName and DevicesTableName.
        /// </summary>
        private string m_strLdapUserName;

        /// <summary>
        /// {0} is the contacts table name. ID is the rowid, which SQLite assigns on insert.
        /// IsCustom holds 0 or 1, and LOCAL_DialCount holds the list state described above. Because
        /// of IF NOT EXISTS, Initialize can run again without harm, but it never changes the
        /// columns of a table that already exists.
        /// </summary>
        private string m_strCreateContactsTableCommand =
           "CREATE TABLE IF NOT EXISTS {0} (\r\n" +
           "               ID INTEGER PRIMARY KEY,GAB_SystemName TEXT,GAB_IPAddress TEXT,GAB_E164Ext TEXT,LDAP_UserName TEXT,\r\n" +
           "               LDAP_Title TEXT,LDAP_Location TEXT,LDAP_PhoneNumber TEXT,LDAP_Email TEXT,LDAP_Account TEXT,\r\n" +
           "               LDAP_Domain TEXT,LDAP_FirstName TEXT,LDAP_LastName TEXT,LDAP_Department TEXT,LDAP_Guid TEXT,\r\n" +
           "               LDAP_XMPPJid TEXT,LDAP_IsGroup TEXT,LDAP_GroupName TEXT,LDAP_GroupID TEXT,LDAP_DeviceURI TEXT,\r\n" +
           "               LOCAL_DialCount INTEGER,IsCustom INTEGER)";

        /// <summary>
        /// ContactID refers to a row ID in the contacts table. LastCallType and LastCallTime are
        /// local call history rather than directory data, and UpdateDevices carries them across a
        /// directory refresh. LastCallTime holds DateTime ticks.
        /// </summary>
        private string m_strCreateDeviceTableCommand =
            "CREATE TABLE IF NOT EXISTS {0} (\r\n" +
            "               ID INTEGER PRIMARY KEY,ContactID INTEGER,ResourceName TEXT,CommonUniqueID TEXT,\r\n" +
            "               IPAddress Text,E164Ext TEXT,H323Alias TEXT,H323URL TEXT,SIPURI TEXT, DeviceModel TEXT, LastCallType TEXT, LastCallTime INTEGER, DeviceType TEXT)";

        /// <summary>
        /// Rewrites only the directory-sourced columns. LOCAL_DialCount and IsCustom are left
        /// alone, so refreshing a contact from the directory keeps its local and frequent state.
        /// </summary>
        private string m_strUpdateContactCommand =
            "UPDATE {0} SET GAB_SystemName = @GAB_SystemName,\r\n" +
            "               GAB_IPAddress = @GAB_IPAddress,GAB_E164Ext = @GAB_E164Ext,LDAP_UserName = @LDAP_UserName,\r\n" +
            "               LDAP_Title = @LDAP_Title,LDAP_Location = @LDAP_Location,LDAP_PhoneNumber = @LDAP_PhoneNumber,\r\n" +
            "               LDAP_Email = @LDAP_Email,LDAP_Account = @LDAP_Account,LDAP_Domain = @LDAP_Domain,\r\n" +
            "               LDAP_FirstName = @LDAP_FirstName,LDAP_LastName = @LDAP_LastName,LDAP_Department = @LDAP_Department,\r\n" +
            "               LDAP_Guid = @LDAP_Guid,LDAP_XMPPJid = @LDAP_XMPPJid,LDAP_IsGroup = @LDAP_IsGroup,LDAP_GroupName = @LDAP_GroupName,\r\n" +
            "               LDAP_GroupID = @LDAP_GroupID,LDAP_DeviceURI = @LDAP_DeviceURI WHERE ID = @contactID";

        /// <summary>
        /// Every placeholder is bound by InsertOneContact. LOCAL_DialCount and IsCustom are the
        /// only columns set from values the contact object does not carry.
        /// </summary>
        private string m_strInsertContactCommand =
            "INSERT INTO {0} (\r\n" +
            "               GAB_SystemName,GAB_IPAddress,GAB_E164Ext,LDAP_UserName,LDAP_Title, \r\n" +
            "               LDAP_Location,LDAP_PhoneNumber,LDAP_Email,LDAP_Account,LDAP_Domain, \r\n" +
            "               LDAP_FirstName,LDAP_LastName,LDAP_Department,LDAP_Guid,LDAP_XMPPJid,\r\n" +
            "               LDAP_IsGroup,LDAP_GroupName,LDAP_GroupID,LDAP_DeviceURI,LOCAL_DialCount,IsCustom\r\n" +
            "               ) VALUES (\r\n" +
            "               @GAB_SystemName,@GAB_IPAddress,@GAB_E164Ext,@LDAP_UserName,@LDAP_Title, \r\n" +
            "               @LDAP_Location,@LDAP_PhoneNumber,@LDAP_Email,@LDAP_Account,@LDAP_Domain, \r\n" +
            "               @LDAP_FirstName,@LDAP_LastName,@LDAP_Department,@LDAP_Guid,@LDAP_XMPPJid,\r\n" +
            "               @LDAP_IsGroup,@LDAP_GroupName,@LDAP_GroupID,@LDAP_DeviceURI,@LOCAL_DialCount,@IsCustom)";

        /// <summary>
        /// The call-history columns are filled with placeholders on insert. UpdateDevices later
        /// writes the preserved values back.
        /// </summary>
        private string m_strInsertDeviceCommand =
            "INSERT INTO {0} (\r\n" +
            "               ContactID,ResourceName,CommonUniqueID,IPAddress,\r\n" +
            "               E164Ext,H323Alias,H323URL,SIPURI,DeviceModel,LastCallType,LastCallTime,DeviceType\r\n" +
            "               ) VALUES (\r\n" +
            "               @ContactID,@ResourceName,@CommonUniqueID,@IPAddress,\r\n" +
            "               @E164Ext,@H323Alias,@H323URL,@SIPURI,@DeviceModel,@LastCallType,@LastCallTime,@DeviceType)";


        /// <summary>
        /// Used on the first search. Directory rows (IsCustom=0) must start with the pattern, while
        /// custom rows may contain it anywhere. UNION merges the two sets and drops rows that are
        /// identical.
        /// </summary>
        private string m_strFirstQueryContactsCommand =
            "SELECT * FROM {0} WHERE (LDAP_UserName LIKE @PrefixPattern OR LDAP_FirstName LIKE @PrefixPattern OR LDAP_LastName LIKE @PrefixPattern) AND IsCustom=0 " +
            "UNION " +
            "SELECT * FROM {0} WHERE (LDAP_UserName LIKE @InnerPattern OR LDAP_FirstName LIKE @InnerPattern OR LDAP_LastName LIKE @InnerPattern) AND IsCustom=1";

        /// <summary>
        /// Used on later searches. It does a substring match over all rows, whatever their IsCustom
        /// value.
        /// </summary>
        private string m_strSecondQueryContactsCommand =
            "SELECT * FROM {0} WHERE LDAP_UserName LIKE @InnerPattern OR LDAP_FirstName LIKE @InnerPattern OR LDAP_LastName LIKE @InnerPattern";

        /// <summary>
        /// This is a substring match, so one JID can match several rows. SearchContactByJID keeps
        /// only the last one.
        /// </summary>
        private string m_strQueryContactByJIDCommand =
            "SELECT * FROM {0} WHERE LDAP_XMPPJid LIKE @InnerPattern";

        /// <summary>
        /// {1} is the contact ID, written into the text by string.Format instead of being bound as
        /// a parameter.
        /// </summary>
        private string m_strQueryDevicesCommand =
            "SELECT * FROM {0} WHERE ContactID = {1}";

        /// <summary>
        /// Reads only the columns UpdateDevices needs to carry call history across a device
        /// replacement. {1} is the contact ID.
        /// </summary>
        private string m_strQueryDevicesMapInfoCommand =
            "SELECT LastCallType, LastCallTime, ResourceName FROM {0} WHERE ContactID = {1}";

        /// <summary>
        /// Matches on ResourceName alone, with no ContactID condition. It therefore updates every
        /// device row with that resource name, in whichever contact it belongs to.
        /// </summary>
        private string m_strUpdateDeviceCallInfoCommand =
            "UPDATE {0} SET LastCallType=@LastCallType, LastCallTime=@LastCallTime WHERE ResourceName=@ResourceName";
        /// <summary>
        /// Local contacts are rows with a count of 0 or more, so this list includes frequent
        /// contacts as well.
        /// </summary>
        private string m_strQueryLocalContactsCommand = "SELECT * FROM {0} WHERE LOCAL_DialCount >= 0";
        /// <summary>
        /// Any non-zero IsCustom counts as custom, whatever the dial count.
        /// </summary>
        private string m_strQueryCustomContactsCommand = "SELECT * FROM {0} WHERE IsCustom != 0";
        /// <summary>
        /// LIMIT 0,5 means offset 0 and count 5, so this returns at most five frequent contacts,
        /// highest dial count first.
        /// </summary>
        private string m_strQueryFreqentContactsCommand = "SELECT * FROM {0} WHERE LOCAL_DialCount > 0 ORDER BY LOCAL_DialCount DESC LIMIT 0,5";
        /// <summary>
        /// Exact match on the user-name key. Used when the contact has no usable JID.
        /// </summary>
        private string m_strQuerySpecificContactsCommand = "SELECT * FROM {0} WHERE LDAP_UserName = @LDAP_UserName AND IsCustom = @IsCustom";
        /// <summary>
        /// Exact match on the JID key. The column name differs in case from LDAP_XMPPJid in the
        /// schema, but SQLite column names are case-insensitive, so it refers to the same column.
        /// </summary>
        private string m_strQuerySpecificContactsCommand_JID = "SELECT * FROM {0} WHERE LDAP_XmppJid = @LDAP_XmppJid AND IsCustom = @IsCustom";
        /// <summary>
        /// Also requires a count of exactly 0, so it finds local contacts that are not frequent.
        /// IfContactExist relies on this.
        /// </summary>
        private string m_strQuerySpecificLocalContactsCommand = "SELECT * FROM {0} WHERE LDAP_UserName = @LDAP_UserName AND IsCustom = @IsCustom AND LOCAL_DialCount=0";
        private string m_strQuerySpecificLocalContactsCommand_JID = "SELECT * FROM {0} WHERE LDAP_XmppJid = @LDAP_XmppJid AND IsCustom = @IsCustom AND LOCAL_DialCount=0";
        /// <summary>
        /// Promotes only rows whose count is below 0, so turning a frequent contact local again
        /// keeps its count. For example, a count of 4 stays 4 and a count of -1 becomes 0.
        /// </summary>
        private string m_strSetLocalContactCommand = "UPDATE {0} SET LOCAL_DialCount=0 WHERE LDAP_UserName = @LDAP_UserName AND IsCustom = @IsCustom and LOCAL_DialCount < 0";
        private string m_strSetLocalContactCommand_JID = "UPDATE {0} SET LOCAL_DialCount=0 WHERE LDAP_XmppJid = @LDAP_XmppJid AND IsCustom = @IsCustom and LOCAL_DialCount < 0";
        /// <summary>
        /// Resets a frequent contact to 0. It leaves the frequent list but stays in the local list.
        /// </summary>
        private string m_strDeGenerationFrequeryCommand = "UPDATE {0} SET LOCAL_DialCount=0 WHERE LDAP_UserName = @LDAP_UserName And IsCustom = @IsCustom";
        private string m_strDeGenerationFrequeryCommand_JID = "UPDATE {0} SET LOCAL_DialCount=0 WHERE LDAP_XmppJid = @LDAP_XmppJid And IsCustom = @IsCustom";
        /// <summary>
        /// Sets the count to -1, which takes the contact out of the local list and also the
        /// frequent list. The directory row itself stays.
        /// </summary>
        private string m_strDeGenerationLocalCommand = "UPDATE {0} SET LOCAL_DialCount=-1 WHERE LDAP_UserName = @LDAP_UserName And IsCustom = @IsCustom";
        private string m_strDeGenerationLocalCommand_JID = "UPDATE {0} SET LOCAL_DialCount=-1 WHERE LDAP_XmppJid = @LDAP_XmppJid And IsCustom = @IsCustom";

        /// <summary>
        /// Read by IncreaseLocalDialCount before it writes the incremented value back with the
        /// command below.
        /// </summary>
        private string m_strQueryDialCountCommand = "SELECT LOCAL_DialCount FROM {0} WHERE LDAP_UserName = @LDAP_UserName And IsCustom = @IsCustom";
        private string m_strQueryDialCountCommand_JID = "SELECT LOCAL_DialCount FROM {0} WHERE LDAP_XmppJid = @LDAP_XmppJid And IsCustom = @IsCustom";

        private string m_strUpdateDialCountCommand = "UPDATE {0} SET LOCAL_DialCount=@LOCAL_DialCount WHERE LDAP_UserName = @LDAP_UserName And IsCustom = @IsCustom";
        private string m_strUpdateDialCountCommand_JID = "UPDATE {0} SET LOCAL_DialCount=@LOCAL_DialCount WHERE LDAP_XmppJid = @LDAP_XmppJid And IsCustom = @IsCustom";
        private string m_strDeleteContactCommand = "DELETE FROM {0} WHERE ID = @ContactID";
        private string m_strDeleteDevicesCommand = "DELETE FROM {0} WHERE ContactID = @ContactID";

        /// <summary>
        /// Reverse lookup from an H.323 E.164 number to a user name. {0} is the contacts table and
        /// {1} the devices table. Only contacts with a count of 0 or more, the local ones, can
        /// match. SQLite treats Local_DialCount as the same column as LOCAL_DialCount.
        /// </summary>
        private string m_strMapToUserByH323E164 =
            "SELECT LDAP_UserName FROM {0} " +
            "WHERE ID IN (SELECT ContactID FROM {1} WHERE E164Ext = @H323E164) AND Local_DialCount >= 0";
        /// <summary>
        /// Same reverse lookup, keyed on the device's H.323 alias.
        /// </summary>
        private string m_strMapToUserByH323Alias =
            "SELECT LDAP_UserName FROM {0} " +
            "WHERE ID IN (SELECT ContactID FROM {1} WHERE H323Alias = @H323Alias) AND Local_DialCount >= 0";
        /// <summary>
        /// Same reverse lookup, keyed on the device's H.323 URL.
        /// </summary>
        private string m_strMapToUserByH323Url =
            "SELECT LDAP_UserName FROM {0} " +
            "WHERE ID IN (SELECT ContactID FROM {1} WHERE H323URL = @H323Url) AND Local_DialCount >= 0";
        /// <summary>
        /// Same reverse lookup, keyed on the stored SIP URI. InsertOneDevice has already stripped a
        /// doubled "sip:" prefix from that value.
        /// </summary>
        private string m_strMapToUserBySIPUri =
            "SELECT LDAP_UserName FROM {0} " +
            "WHERE ID IN (SELECT ContactID FROM {1} WHERE SIPURI = @SIPUri) AND Local_DialCount >= 0";
        /// <summary>
        /// Directory contacts that are not in the local list: IsCustom 0 and a count below 0.
        /// </summary>
        private string m_strQueryUnCustomAndUnFavoriteContactsCommand = "SELECT * FROM {0} WHERE IsCustom = 0 and LOCAL_DialCount < 0";


        /// <summary>
        /// Starts with an empty user name, so the shared default tables are used until
        /// setLdapUserName is called.
        /// </summary>
        public SQLiteContactsTable()
        {
            m_strLdapUserName = String.Empty;
        }

        #region Interface implementation

        /// <summary>
        /// Creates both tables for the current user name while holding the writer lock. It always
        /// returns true when it finishes. Any SQLite exception still releases the lock in finally
        /// and is then passed up to the caller.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    EnsureContactsTable(conn);
                    EnsureDevicesTable(conn);
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return true;
        }

        /// <summary>
        /// Changes which tables every later call reads and writes, but creates nothing itself. Call
        /// Initialize afterwards so the user's tables exist before they are queried.
        /// </summary>
        public void setLdapUserName(String ldapUserName)
        {
            m_strLdapUserName = ldapUserName;
        }

        /// <summary>
        /// Builds the contacts table name from the user name. For example, "alice" becomes
        /// "[ContactsTable_alice]". Square brackets quote the identifier, and a "]" inside the name
        /// is doubled, so "a]b" becomes "[ContactsTable_a]]b]" and the name cannot close the quote
        /// early. An empty name gives the plain "ContactsTable".
        /// </summary>
        private string ContactsTableName
        {
            get
            {
                if (String.IsNullOrEmpty(m_strLdapUserName))
                    return "ContactsTable";
                else
                    return string.Format("[{0}_{1}]", "ContactsTable", m_strLdapUserName.Replace("]", "]]"));
            }
        }

        /// <summary>
        /// Same naming rule as ContactsTableName, with the "DevicesTable" prefix.
        /// </summary>
        private string DevicesTableName
        {
            get
            {
                if (String.IsNullOrEmpty(m_strLdapUserName))
                    return "DevicesTable";
                else
                    return string.Format("[{0}_{1}]", "DevicesTable", m_strLdapUserName.Replace("]", "]]"));
            }
        }

        /// <summary>
        /// Holds the reader lock. It finds contacts whose devices carry this E.164 number and
        /// returns true if any do. When several rows match, the loop overwrites strMappedName each
        /// time, so the last row wins. With no match, strMappedName is left exactly as the caller
        /// passed it in.
        /// </summary>
        public bool MapToUserByH323E164(String h323E164, ref String strMappedName)
        {
            bool bRet = false;
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strMapToUserByH323E164, ContactsTableName, DevicesTableName);
                    qcmd.Parameters.Add(new SQLiteParameter("@H323E164", h323E164));
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        strMappedName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        bRet = true;
                    }
                    rdr.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return bRet;
        }

        /// <summary>
        /// Same pattern as MapToUserByH323E164, keyed on the H.323 alias. The last matching row
        /// wins, and strMappedName is untouched when it returns false.
        /// </summary>
        public bool MapToUserByH323Alias(String h323Alias, ref String strMappedName)
        {
            bool bRet = false;
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strMapToUserByH323Alias, ContactsTableName, DevicesTableName);
                    qcmd.Parameters.Add(new SQLiteParameter("@H323Alias", h323Alias));
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        strMappedName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        bRet = true;
                    }
                    rdr.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return bRet;
        }

        /// <summary>
        /// Same pattern as MapToUserByH323E164, keyed on the H.323 URL.
        /// </summary>
        public bool MapToUserByH323Url(String h323Url, ref String strMappedName)
        {
            bool bRet = false;
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strMapToUserByH323Url, ContactsTableName, DevicesTableName);
                    qcmd.Parameters.Add(new SQLiteParameter("@H323Url", h323Url));
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        strMappedName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        bRet = true;
                    }
                    rdr.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return bRet;
        }

        /// <summary>
        /// Same pattern as MapToUserByH323E164, keyed on the SIP URI as it was stored, after any
        /// doubled "sip:" prefix was removed.
        /// </summary>
        public bool MapToUserBySIPUri(String sipUri, ref String strMappedName)
        {
            bool bRet = false;
            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strMapToUserBySIPUri, ContactsTableName, DevicesTableName);
                    qcmd.Parameters.Add(new SQLiteParameter("@SIPUri", sipUri));
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        strMappedName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        bRet = true;
                    }
                    rdr.Close();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return bRet;
        }

        /// <summary>
        /// Merges a batch from the directory into the tables inside one transaction under the
        /// writer lock. A null array returns false without touching the database. Each contact is
        /// looked up as a non-custom row. If it exists, its fields are updated and its devices
        /// replaced with call history kept. If not, it is inserted with a count of -1 and its
        /// devices are added.
        /// </summary>
        public bool UpdateContacts(DirectoryContact[] contacts)
        {
            if (contacts == null)
                return false;
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteTransaction transaction = conn.BeginTransaction();

                    int contactID = 0;
                    foreach (DirectoryContact contact in contacts)
                    {
                        // The trim changes the caller's object and must happen before
                        // GetContactID. When there is no JID, the lookup compares the user name
                        // exactly, so " bob " would never match a stored "bob".
                        contact.ldapUserName = contact.ldapUserName.Trim();
                        LogManager.Debug("SQLiteContactsTable::UpdateContacts Update Contact. FirstName:{0}  LastName:{1} UserName:{2}",contact.ldapFirstName,contact.ldapLastName,contact.ldapUserName);
                        // Returns -1 when no non-custom row has this key, and that -1 sends the
                        // contact down the insert branch.
                        contactID = GetContactID(conn, contact, false);
                        if (-1 != contactID)
                        {
                            UpdateOneContact(conn, contactID, contact);

                            // UpdateDevices deletes the contact's old device rows and inserts
                            // these ones, copying over LastCallType and LastCallTime by resource
                            // name.
                            LdapDevice[] backupDevices = contact.LdapDevice;

                            UpdateDevices(conn, contactID, backupDevices);

                        }
                        else
                        {
                            InsertOneContact(conn, contact, false);
                            // InsertOneContact returns the number of affected rows, not the new
                            // ID, so the row is looked up again to get the ID the devices need.
                            contactID = GetContactID(conn, contact, false);

                            InsertDevices(conn, contactID, contact.LdapDevice);
                        }
                    }
                    // If anything throws before this line, the transaction is never committed and
                    // the exception reaches the caller after the lock is released.
                    transaction.Commit();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return true;
        }

        /// <summary>
        /// Removes each contact's devices and then its row, in one transaction under the writer
        /// lock. Each contact is matched with its own IsCustom flag. When no row matches,
        /// GetContactID returns -1 and both deletes run with that ID. A null array returns false.
        /// </summary>
        public bool DeleteContacts(ContactInfo[] contacts)
        {
            if (contacts == null)
                return false;

            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteTransaction transaction = conn.BeginTransaction();

                    int contactID = 0;
                    foreach (ContactInfo contact in contacts)
                    {
                        LogManager.Debug("SQLiteContactsTable::DeleteContacts Delete Contact. FirstName:{0}  LastName:{1} UserName:{2}", contact.LDAPFirstName, contact.LDAPLastName, contact.LDAPUserName);
                        contactID = GetContactID(conn, contact.ToDirectoryContact(), contact.IsCustom);
                        DeleteDevices(conn, contactID);
                        DeleteContact(conn, contactID);
                    }
                    transaction.Commit();
                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return true;
        }

        /// <summary>
        /// Searches user, first and last names with LIKE, which SQLite compares case-insensitively
        /// for ASCII. For the pattern "jo", the first search returns directory rows starting with
        /// "jo" plus custom rows containing "jo" anywhere. Later searches return every row
        /// containing "jo". Each result gets its devices, loaded on the same connection while the
        /// reader is still open.
        /// </summary>
        public ContactInfo[] SearchContacts(String pattern, bool isFirstTimeToSearch)
        {
            List<ContactInfo> contactList = new List<ContactInfo>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    if (isFirstTimeToSearch)
                    {
                        qcmd.CommandText = string.Format(m_strFirstQueryContactsCommand, ContactsTableName);
                        // The prefix form ends with "%" only. For example, "jo" becomes "jo%".
                        qcmd.Parameters.Add(new SQLiteParameter("@PrefixPattern", pattern + "%"));
                    }
                    else
                        qcmd.CommandText = string.Format(m_strSecondQueryContactsCommand, ContactsTableName);
                    // Bound on both branches. The first query uses it only for its custom half,
                    // while the second query uses it for every row.
                    qcmd.Parameters.Add(new SQLiteParameter("@InnerPattern", "%" + pattern + "%"));

                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        ContactInfo contact = new ContactInfo();
                        contact.GabSystemName = rdr.GetString(rdr.GetOrdinal("GAB_SystemName"));
                        contact.GabIPAddress = rdr.GetString(rdr.GetOrdinal("GAB_IPAddress"));
                        contact.GabE164Ext = rdr.GetString(rdr.GetOrdinal("GAB_E164Ext"));

                        contact.LDAPUserName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        contact.LDAPTitle = rdr.GetString(rdr.GetOrdinal("LDAP_Title"));
                        contact.LDAPLocation = rdr.GetString(rdr.GetOrdinal("LDAP_Location"));
                        contact.LDAPPhoneNumber = rdr.GetString(rdr.GetOrdinal("LDAP_PhoneNumber"));
                        contact.LDAPEmail = rdr.GetString(rdr.GetOrdinal("LDAP_Email"));
                        contact.LDAPAccount = rdr.GetString(rdr.GetOrdinal("LDAP_Account"));
                        contact.LDAPDomain = rdr.GetString(rdr.GetOrdinal("LDAP_Domain"));
                        contact.LDAPFirstName = rdr.GetString(rdr.GetOrdinal("LDAP_FirstName"));
                        contact.LDAPLastName = rdr.GetString(rdr.GetOrdinal("LDAP_LastName"));
                        contact.LDAPDepartment = rdr.GetString(rdr.GetOrdinal("LDAP_Department"));
                        contact.LDAPGuid = rdr.GetString(rdr.GetOrdinal("LDAP_Guid"));
                        contact.LDAPXmppJid = rdr.GetString(rdr.GetOrdinal("LDAP_XMPPJid"));
                        contact.LDAPIsGroup = rdr.GetString(rdr.GetOrdinal("LDAP_IsGroup"));
                        contact.LDAPGroupName = rdr.GetString(rdr.GetOrdinal("LDAP_GroupName"));
                        contact.LDAPGroupID = rdr.GetString(rdr.GetOrdinal("LDAP_GroupID"));
                        contact.LDAPDeviceURI = rdr.GetString(rdr.GetOrdinal("LDAP_DeviceURI"));

                        contact.LocalDialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                        // The integer flag is turned into a bool, so any non-zero stored value
                        // reads back as custom.
                        int IsCustom = rdr.GetInt32(rdr.GetOrdinal("IsCustom"));
                        if (0 != IsCustom) contact.IsCustom = true;
                        else contact.IsCustom = false;

                        // Device rows are joined in code through the contact's ID rather than in
                        // SQL.
                        contact.Devices = SearchDevicesForContact(conn, rdr.GetInt32(rdr.GetOrdinal("ID")));
                        contactList.Add(contact);
                    }
                    rdr.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return contactList.ToArray();
        }

        /// <summary>
        /// Matches the JID as a substring. The loop creates a new ContactInfo for each matching row
        /// and keeps only the last one. It returns null when nothing matches.
        /// </summary>
        public ContactInfo SearchContactByJID(String jid)
        {
            ContactInfo contact = null;

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strQueryContactByJIDCommand, ContactsTableName);
                    // The JID is wrapped in "%" on both sides, so "ann" would also match a JID
                    // such as "joann@host".
                    qcmd.Parameters.Add(new SQLiteParameter("@InnerPattern", "%" + jid + "%"));

                    SQLiteDataReader rdr = qcmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        contact = new ContactInfo();
                        contact.GabSystemName = rdr.GetString(rdr.GetOrdinal("GAB_SystemName"));
                        contact.GabIPAddress = rdr.GetString(rdr.GetOrdinal("GAB_IPAddress"));
                        contact.GabE164Ext = rdr.GetString(rdr.GetOrdinal("GAB_E164Ext"));

                        contact.LDAPUserName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        contact.LDAPTitle = rdr.GetString(rdr.GetOrdinal("LDAP_Title"));
                        contact.LDAPLocation = rdr.GetString(rdr.GetOrdinal("LDAP_Location"));
                        contact.LDAPPhoneNumber = rdr.GetString(rdr.GetOrdinal("LDAP_PhoneNumber"));
                        contact.LDAPEmail = rdr.GetString(rdr.GetOrdinal("LDAP_Email"));
                        contact.LDAPAccount = rdr.GetString(rdr.GetOrdinal("LDAP_Account"));
                        contact.LDAPDomain = rdr.GetString(rdr.GetOrdinal("LDAP_Domain"));
                        contact.LDAPFirstName = rdr.GetString(rdr.GetOrdinal("LDAP_FirstName"));
                        contact.LDAPLastName = rdr.GetString(rdr.GetOrdinal("LDAP_LastName"));
                        contact.LDAPDepartment = rdr.GetString(rdr.GetOrdinal("LDAP_Department"));
                        contact.LDAPGuid = rdr.GetString(rdr.GetOrdinal("LDAP_Guid"));
                        contact.LDAPXmppJid = rdr.GetString(rdr.GetOrdinal("LDAP_XMPPJid"));
                        contact.LDAPIsGroup = rdr.GetString(rdr.GetOrdinal("LDAP_IsGroup"));
                        contact.LDAPGroupName = rdr.GetString(rdr.GetOrdinal("LDAP_GroupName"));
                        contact.LDAPGroupID = rdr.GetString(rdr.GetOrdinal("LDAP_GroupID"));
                        contact.LDAPDeviceURI = rdr.GetString(rdr.GetOrdinal("LDAP_DeviceURI"));

                        contact.LocalDialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                        int IsCustom = rdr.GetInt32(rdr.GetOrdinal("IsCustom"));
                        if (0 != IsCustom) contact.IsCustom = true;
                        else contact.IsCustom = false;

                        contact.Devices = SearchDevicesForContact(conn, rdr.GetInt32(rdr.GetOrdinal("ID")));
                    }
                    rdr.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return contact;
        }

        /// <summary>
        /// Looks up the stored directory copy of a contact by its exact key: the JID, or the user
        /// name when the JID is empty or "(null)". Only the first matching row is read, and null is
        /// returned when there is none.
        /// </summary>
        public ContactInfo SearchContactByDirectoryContact(DirectoryContact dc)
        {
            ContactInfo contact = null;

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();

                    // the empty of JID do happened 
                    if ((String.IsNullOrEmpty(dc.ldapXmppJid)) || ("(null)".Equals(dc.ldapXmppJid.ToLower().Trim())))
                    {
                        qcmd.CommandText = string.Format(m_strQuerySpecificContactsCommand, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", dc.ldapUserName));
                    }
                    else
                    {
                        qcmd.CommandText = string.Format(m_strQuerySpecificContactsCommand_JID, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", dc.ldapXmppJid));
                    }
                    // Fixed at 0, so only directory rows are searched here, never custom ones.
                    int Param_IsCustom = 0;
                    qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", Param_IsCustom));

                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    if (rdr.Read())
                    {
                        contact = new ContactInfo();
                        contact.GabSystemName = rdr.GetString(rdr.GetOrdinal("GAB_SystemName"));
                        contact.GabIPAddress = rdr.GetString(rdr.GetOrdinal("GAB_IPAddress"));
                        contact.GabE164Ext = rdr.GetString(rdr.GetOrdinal("GAB_E164Ext"));

                        contact.LDAPUserName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        contact.LDAPTitle = rdr.GetString(rdr.GetOrdinal("LDAP_Title"));
                        contact.LDAPLocation = rdr.GetString(rdr.GetOrdinal("LDAP_Location"));
                        contact.LDAPPhoneNumber = rdr.GetString(rdr.GetOrdinal("LDAP_PhoneNumber"));
                        contact.LDAPEmail = rdr.GetString(rdr.GetOrdinal("LDAP_Email"));
                        contact.LDAPAccount = rdr.GetString(rdr.GetOrdinal("LDAP_Account"));
                        contact.LDAPDomain = rdr.GetString(rdr.GetOrdinal("LDAP_Domain"));
                        contact.LDAPFirstName = rdr.GetString(rdr.GetOrdinal("LDAP_FirstName"));
                        contact.LDAPLastName = rdr.GetString(rdr.GetOrdinal("LDAP_LastName"));
                        contact.LDAPDepartment = rdr.GetString(rdr.GetOrdinal("LDAP_Department"));
                        contact.LDAPGuid = rdr.GetString(rdr.GetOrdinal("LDAP_Guid"));
                        contact.LDAPXmppJid = rdr.GetString(rdr.GetOrdinal("LDAP_XMPPJid"));
                        contact.LDAPIsGroup = rdr.GetString(rdr.GetOrdinal("LDAP_IsGroup"));
                        contact.LDAPGroupName = rdr.GetString(rdr.GetOrdinal("LDAP_GroupName"));
                        contact.LDAPGroupID = rdr.GetString(rdr.GetOrdinal("LDAP_GroupID"));
                        contact.LDAPDeviceURI = rdr.GetString(rdr.GetOrdinal("LDAP_DeviceURI"));

                        contact.LocalDialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                        int IsCustom = rdr.GetInt32(rdr.GetOrdinal("IsCustom"));
                        if (0 != IsCustom) contact.IsCustom = true;
                        else contact.IsCustom = false;

                        contact.Devices = SearchDevicesForContact(conn, rdr.GetInt32(rdr.GetOrdinal("ID")));
                    }

                    rdr.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return contact;
        }

        /// <summary>
        /// Returns every local contact, which is every row with a count of 0 or more, frequent ones
        /// included, each with its devices.
        /// </summary>
        public ContactInfo[] SearchLocalContacts()
        {
            List<ContactInfo> contactList = new List<ContactInfo>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strQueryLocalContactsCommand, ContactsTableName);
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        ContactInfo contact = new ContactInfo();
                        contact.GabSystemName = rdr.GetString(rdr.GetOrdinal("GAB_SystemName"));
                        contact.GabIPAddress = rdr.GetString(rdr.GetOrdinal("GAB_IPAddress"));
                        contact.GabE164Ext = rdr.GetString(rdr.GetOrdinal("GAB_E164Ext"));

                        contact.LDAPUserName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        contact.LDAPTitle = rdr.GetString(rdr.GetOrdinal("LDAP_Title"));
                        contact.LDAPLocation = rdr.GetString(rdr.GetOrdinal("LDAP_Location"));
                        contact.LDAPPhoneNumber = rdr.GetString(rdr.GetOrdinal("LDAP_PhoneNumber"));
                        contact.LDAPEmail = rdr.GetString(rdr.GetOrdinal("LDAP_Email"));
                        contact.LDAPAccount = rdr.GetString(rdr.GetOrdinal("LDAP_Account"));
                        contact.LDAPDomain = rdr.GetString(rdr.GetOrdinal("LDAP_Domain"));
                        contact.LDAPFirstName = rdr.GetString(rdr.GetOrdinal("LDAP_FirstName"));
                        contact.LDAPLastName = rdr.GetString(rdr.GetOrdinal("LDAP_LastName"));
                        contact.LDAPDepartment = rdr.GetString(rdr.GetOrdinal("LDAP_Department"));
                        contact.LDAPGuid = rdr.GetString(rdr.GetOrdinal("LDAP_Guid"));
                        contact.LDAPXmppJid = rdr.GetString(rdr.GetOrdinal("LDAP_XMPPJid"));
                        contact.LDAPIsGroup = rdr.GetString(rdr.GetOrdinal("LDAP_IsGroup"));
                        contact.LDAPGroupName = rdr.GetString(rdr.GetOrdinal("LDAP_GroupName"));
                        contact.LDAPGroupID = rdr.GetString(rdr.GetOrdinal("LDAP_GroupID"));
                        contact.LDAPDeviceURI = rdr.GetString(rdr.GetOrdinal("LDAP_DeviceURI"));

                        contact.LocalDialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                        int IsCustom = rdr.GetInt32(rdr.GetOrdinal("IsCustom"));
                        if (0 != IsCustom) contact.IsCustom = true;
                        else contact.IsCustom = false;

                        contact.Devices = SearchDevicesForContact(conn, rdr.GetInt32(rdr.GetOrdinal("ID")));
                        contactList.Add(contact);
                    }
                    rdr.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return contactList.ToArray();
        }

        /// <summary>
        /// Returns every custom contact, whether or not it is local or frequent.
        /// </summary>
        public ContactInfo[] QueryCustomContacts()
        {

            List<ContactInfo> contactList = new List<ContactInfo>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strQueryCustomContactsCommand, ContactsTableName);
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        ContactInfo contact = new ContactInfo();

                        contact.GabSystemName = rdr.GetString(rdr.GetOrdinal("GAB_SystemName"));
                        contact.GabIPAddress = rdr.GetString(rdr.GetOrdinal("GAB_IPAddress"));
                        contact.GabE164Ext = rdr.GetString(rdr.GetOrdinal("GAB_E164Ext"));

                        contact.LDAPUserName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        contact.LDAPTitle = rdr.GetString(rdr.GetOrdinal("LDAP_Title"));
                        contact.LDAPLocation = rdr.GetString(rdr.GetOrdinal("LDAP_Location"));
                        contact.LDAPPhoneNumber = rdr.GetString(rdr.GetOrdinal("LDAP_PhoneNumber"));
                        contact.LDAPEmail = rdr.GetString(rdr.GetOrdinal("LDAP_Email"));
                        contact.LDAPAccount = rdr.GetString(rdr.GetOrdinal("LDAP_Account"));
                        contact.LDAPDomain = rdr.GetString(rdr.GetOrdinal("LDAP_Domain"));
                        contact.LDAPFirstName = rdr.GetString(rdr.GetOrdinal("LDAP_FirstName"));
                        contact.LDAPLastName = rdr.GetString(rdr.GetOrdinal("LDAP_LastName"));
                        contact.LDAPDepartment = rdr.GetString(rdr.GetOrdinal("LDAP_Department"));
                        contact.LDAPGuid = rdr.GetString(rdr.GetOrdinal("LDAP_Guid"));
                        contact.LDAPXmppJid = rdr.GetString(rdr.GetOrdinal("LDAP_XMPPJid"));
                        contact.LDAPIsGroup = rdr.GetString(rdr.GetOrdinal("LDAP_IsGroup"));
                        contact.LDAPGroupName = rdr.GetString(rdr.GetOrdinal("LDAP_GroupName"));
                        contact.LDAPGroupID = rdr.GetString(rdr.GetOrdinal("LDAP_GroupID"));
                        contact.LDAPDeviceURI = rdr.GetString(rdr.GetOrdinal("LDAP_DeviceURI"));

                        contact.LocalDialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                        int IsCustom = rdr.GetInt32(rdr.GetOrdinal("IsCustom"));
                        if (0 != IsCustom) contact.IsCustom = true;
                        else contact.IsCustom = false;


                        contact.Devices = SearchDevicesForContact(conn, rdr.GetInt32(rdr.GetOrdinal("ID")));
                        contactList.Add(contact);
                    }
                    rdr.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return contactList.ToArray();
        }

        /// <summary>
        /// Returns directory contacts not yet in the local list, for example as candidates to add.
        /// Custom rows and local rows are left out.
        /// </summary>
        public ContactInfo[] QueryUnCustomContacts()
        {

            List<ContactInfo> contactList = new List<ContactInfo>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strQueryUnCustomAndUnFavoriteContactsCommand, ContactsTableName);
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        ContactInfo contact = new ContactInfo();

                        contact.GabSystemName = rdr.GetString(rdr.GetOrdinal("GAB_SystemName"));
                        contact.GabIPAddress = rdr.GetString(rdr.GetOrdinal("GAB_IPAddress"));
                        contact.GabE164Ext = rdr.GetString(rdr.GetOrdinal("GAB_E164Ext"));

                        contact.LDAPUserName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        contact.LDAPTitle = rdr.GetString(rdr.GetOrdinal("LDAP_Title"));
                        contact.LDAPLocation = rdr.GetString(rdr.GetOrdinal("LDAP_Location"));
                        contact.LDAPPhoneNumber = rdr.GetString(rdr.GetOrdinal("LDAP_PhoneNumber"));
                        contact.LDAPEmail = rdr.GetString(rdr.GetOrdinal("LDAP_Email"));
                        contact.LDAPAccount = rdr.GetString(rdr.GetOrdinal("LDAP_Account"));
                        contact.LDAPDomain = rdr.GetString(rdr.GetOrdinal("LDAP_Domain"));
                        contact.LDAPFirstName = rdr.GetString(rdr.GetOrdinal("LDAP_FirstName"));
                        contact.LDAPLastName = rdr.GetString(rdr.GetOrdinal("LDAP_LastName"));
                        contact.LDAPDepartment = rdr.GetString(rdr.GetOrdinal("LDAP_Department"));
                        contact.LDAPGuid = rdr.GetString(rdr.GetOrdinal("LDAP_Guid"));
                        contact.LDAPXmppJid = rdr.GetString(rdr.GetOrdinal("LDAP_XMPPJid"));
                        contact.LDAPIsGroup = rdr.GetString(rdr.GetOrdinal("LDAP_IsGroup"));
                        contact.LDAPGroupName = rdr.GetString(rdr.GetOrdinal("LDAP_GroupName"));
                        contact.LDAPGroupID = rdr.GetString(rdr.GetOrdinal("LDAP_GroupID"));
                        contact.LDAPDeviceURI = rdr.GetString(rdr.GetOrdinal("LDAP_DeviceURI"));

                        contact.LocalDialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                        int IsCustom = rdr.GetInt32(rdr.GetOrdinal("IsCustom"));
                        if (0 != IsCustom) contact.IsCustom = true;
                        else contact.IsCustom = false;


                        contact.Devices = SearchDevicesForContact(conn, rdr.GetInt32(rdr.GetOrdinal("ID")));
                        contactList.Add(contact);
                    }
                    rdr.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return contactList.ToArray();
        }

        /// <summary>
        /// Returns up to five rows with a count above 0, highest first. Ties come back in whatever
        /// order SQLite produces.
        /// </summary>
        public ContactInfo[] SearchLocalFrequentContacts()
        {
            List<ContactInfo> contactList = new List<ContactInfo>();

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                    qcmd.CommandText = string.Format(m_strQueryFreqentContactsCommand, ContactsTableName);
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        ContactInfo contact = new ContactInfo();
                        contact.GabSystemName = rdr.GetString(rdr.GetOrdinal("GAB_SystemName"));
                        contact.GabIPAddress = rdr.GetString(rdr.GetOrdinal("GAB_IPAddress"));
                        contact.GabE164Ext = rdr.GetString(rdr.GetOrdinal("GAB_E164Ext"));

                        contact.LDAPUserName = rdr.GetString(rdr.GetOrdinal("LDAP_UserName"));
                        contact.LDAPTitle = rdr.GetString(rdr.GetOrdinal("LDAP_Title"));
                        contact.LDAPLocation = rdr.GetString(rdr.GetOrdinal("LDAP_Location"));
                        contact.LDAPPhoneNumber = rdr.GetString(rdr.GetOrdinal("LDAP_PhoneNumber"));
                        contact.LDAPEmail = rdr.GetString(rdr.GetOrdinal("LDAP_Email"));
                        contact.LDAPAccount = rdr.GetString(rdr.GetOrdinal("LDAP_Account"));
                        contact.LDAPDomain = rdr.GetString(rdr.GetOrdinal("LDAP_Domain"));
                        contact.LDAPFirstName = rdr.GetString(rdr.GetOrdinal("LDAP_FirstName"));
                        contact.LDAPLastName = rdr.GetString(rdr.GetOrdinal("LDAP_LastName"));
                        contact.LDAPDepartment = rdr.GetString(rdr.GetOrdinal("LDAP_Department"));
                        contact.LDAPGuid = rdr.GetString(rdr.GetOrdinal("LDAP_Guid"));
                        contact.LDAPXmppJid = rdr.GetString(rdr.GetOrdinal("LDAP_XMPPJid"));
                        contact.LDAPIsGroup = rdr.GetString(rdr.GetOrdinal("LDAP_IsGroup"));
                        contact.LDAPGroupName = rdr.GetString(rdr.GetOrdinal("LDAP_GroupName"));
                        contact.LDAPGroupID = rdr.GetString(rdr.GetOrdinal("LDAP_GroupID"));
                        contact.LDAPDeviceURI = rdr.GetString(rdr.GetOrdinal("LDAP_DeviceURI"));

                        contact.LocalDialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                        int IsCustom = rdr.GetInt32(rdr.GetOrdinal("IsCustom"));

                        if (0 != IsCustom) contact.IsCustom = true;
                        else contact.IsCustom = false;

                        // Marks the result so that DeGenerationContact later resets it to 0 rather
                        // than to -1.
                        contact.IsFrequent = true;
                        contact.Devices = SearchDevicesForContact(conn, rdr.GetInt32(rdr.GetOrdinal("ID")));
                        contactList.Add(contact);
                    }
                    rdr.Close();

                    conn.Close();
                }
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return contactList.ToArray();
        }

        /// <summary>
        /// Returns true only when a row with this key and IsCustom flag has a count of exactly 0. A
        /// frequent contact with a count of 3, or a directory row at -1, gives false. Any exception
        /// is logged and reported as false.
        /// </summary>
        public bool IfContactExist(ContactInfo contact)
        {
            bool ret = false;

            try
            {
                SQLiteDBProvider.Lock.AcquireReadLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand qcmd = conn.CreateCommand();

                    // no JID, use the user name
                    if ((String.IsNullOrEmpty(contact.LDAPXmppJid)) || ("(null)".Equals(contact.LDAPXmppJid.ToLower().Trim())))
                    {
                        qcmd.CommandText = string.Format(m_strQuerySpecificLocalContactsCommand, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.LDAPUserName));
                    }
                    else
                    {
                        qcmd.CommandText = string.Format(m_strQuerySpecificLocalContactsCommand_JID, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", contact.LDAPXmppJid));
                    }

                    int i = 1;
                    if (true == contact.IsCustom)
                    {
                        qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    }
                    else
                    {
                        i = 0;
                        qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    }
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    // HasRows is enough here, because only whether a matching row exists matters.
                    if (rdr.HasRows)
                    {
                        ret = true;
                    }
                    rdr.Close();
                }
            }
            catch (Exception e)
            {
                ret = false;
                LogManager.Exception(e);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseReadLock();
            }
            return ret;
        }

        /// <summary>
        /// Puts a contact in the local list. A custom contact is always deleted and inserted again
        /// with fresh fields, which gives it a new ID and resets its count to 0. A directory
        /// contact is inserted only if it is missing. The final update then moves any count below 0
        /// up to 0, so an existing frequent count such as 4 survives. None of this runs in a
        /// transaction. Exceptions are logged and give false.
        /// </summary>
        public bool SetLocalContact(ContactInfo contact)
        {
            bool ret = true;

            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    // first, check , if the local item already exist ... 
                    bool already = false;
                    SQLiteCommand qcmd = conn.CreateCommand();
                    // no JID, use the user name
                    if ((String.IsNullOrEmpty(contact.LDAPXmppJid)) || ("(null)".Equals(contact.LDAPXmppJid.ToLower().Trim())))
                    {
                        qcmd.CommandText = string.Format(m_strQuerySpecificContactsCommand, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.LDAPUserName));
                    }
                    else
                    { 
                        qcmd.CommandText = string.Format(m_strQuerySpecificContactsCommand_JID, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", contact.LDAPXmppJid));
                    }


                    // i stays at the 0 or 1 bound here and is used again for the final update
                    // command.
                    int i = 1;
                    if (true == contact.IsCustom)
                    {
                        qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    }
                    else
                    {
                        i = 0;
                        qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    }
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        already = true;
                    }
                    rdr.Close();

                    // second, according to if it exist, add it
                    
                    if (contact.IsCustom)
                    {
                        
                        //1. get the contact id
                        int contactID = GetContactID(conn, contact.ToDirectoryContact(), contact.IsCustom);
                        //2. if contact already exist, Delete contact and delete its device
                        if (already)
                        {
                            // The contact ID was read before the delete. Once the row is inserted
                            // again it gets a new ID, which is why the lookup runs again below.
                            DeleteContact(conn, contactID);
                            DeleteDevices(conn, contactID);
                        }
                        //3. insert to table
                        contact.LDAPAccount = contact.LDAPUserName;
                        // LDAPAccount was overwritten with the user name just above, which also
                        // changes the caller's ContactInfo.
                        InsertOneContact(conn, contact.ToDirectoryContact(), contact.IsCustom);

                        contactID = GetContactID(conn, contact.ToDirectoryContact(), contact.IsCustom);
                        InsertDevices(conn, contactID, contact.ToDirectoryContact().LdapDevice);
                    }
                    
                    else
                    {
                        // An existing directory row is not rewritten here. Only its count changes,
                        // through the update that follows.
                        if (already == false)
                        {
                            //1. get the contact id
                            InsertOneContact(conn, contact.ToDirectoryContact(), contact.IsCustom);
                            int contactID = GetContactID(conn, contact.ToDirectoryContact(), contact.IsCustom);
                            //2. insert to table
                            InsertDevices(conn, contactID, contact.ToDirectoryContact().LdapDevice);
                        }
                    }

                    // A newly inserted row starts at -1, so this update is what makes it local.
                    SQLiteCommand ucmd = conn.CreateCommand();
                    
                    // update a LDAP contact to local contact, we need update DialCount to 0.
                    if ((String.IsNullOrEmpty(contact.LDAPXmppJid)) || ("(null)".Equals(contact.LDAPXmppJid.ToLower().Trim())))
                    {
                        ucmd.CommandText = string.Format(m_strSetLocalContactCommand, ContactsTableName);
                        ucmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.LDAPUserName));
                    }
                    else
                    {
                        ucmd.CommandText = string.Format(m_strSetLocalContactCommand_JID, ContactsTableName);
                        ucmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", contact.LDAPXmppJid));
                    }
                    ucmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    ucmd.ExecuteNonQuery();

                    conn.Close();
                }
            }
            catch (Exception e)
            {
                ret = false;
                LogManager.Exception(e);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return ret;
        }


        /// <summary>
        /// Takes a contact out of a list. A frequent contact is reset to 0, which keeps it local,
        /// while any other contact goes to -1, which takes it out of the local list. The row and
        /// its devices stay in the table. For example, a frequent contact with a count of 7 becomes
        /// 0. Exceptions are logged and give false.
        /// </summary>
        public bool DeGenerationContact(ContactInfo contact)
        {

            bool ret = true;

            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand ucmd = conn.CreateCommand();
                    if (contact.IsFrequent)
                    {
                        if ( (String.IsNullOrEmpty (contact.LDAPXmppJid )) || ( "(null)".Equals(contact.LDAPXmppJid.ToLower().Trim())))
                            ucmd.CommandText = string.Format(m_strDeGenerationFrequeryCommand, ContactsTableName);
                        else
                            ucmd.CommandText = string.Format(m_strDeGenerationFrequeryCommand_JID, ContactsTableName);
                    }
                    else
                    {
                        if ((String.IsNullOrEmpty(contact.LDAPXmppJid)) || ("(null)".Equals(contact.LDAPXmppJid.ToLower().Trim())))
                            ucmd.CommandText = string.Format(m_strDeGenerationLocalCommand, ContactsTableName);
                        else
                            ucmd.CommandText = string.Format(m_strDeGenerationLocalCommand_JID, ContactsTableName);
                    }

                    // Uses the same JID test as the command choice above, so the parameter bound
                    // always matches the placeholder in the chosen text.
                    if ((String.IsNullOrEmpty(contact.LDAPXmppJid)) || ("(null)".Equals(contact.LDAPXmppJid.ToLower().Trim())))
                        ucmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.LDAPUserName));
                    else
                        ucmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", contact.LDAPXmppJid));

                    int i = 1;
                    if (true == contact.IsCustom)
                    {
                       /* 
                        * This happens when user select to delete a custom contact from their device. (and while the contact used to be favorite)
                        * So, in this scenario, if the custom contact is NULL in LOCAL_DialCount( just custom contacts, no icon, no delete icon), 
                        * the custom contact will disappear from the screen.
                        * */
                        DeleteContacts(new ContactInfo[] { contact });
                    }
                    else
                    {
                        i = 0;
                    }
                    // A custom contact is already deleted above, so the update then changes no row.
                    ucmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    ucmd.ExecuteNonQuery();

                    conn.Close();
                }
            }
            catch (Exception e)
            {
                ret = false;
                LogManager.Exception(e);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return ret;
        }

        /// <summary>
        /// this is for update custom contact
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool UpdateLocalContact(ContactInfo contact)
        {
            bool ret = true;

            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    // The row is found by its key together with the contact's own IsCustom flag.
                    // If there is no row, the method returns false and writes nothing. Otherwise
                    // the fields and devices are replaced, call history is kept by UpdateDevices,
                    // and the count is left alone. These steps do not share a transaction.
                    int contactID = GetContactID(conn, contact.ToDirectoryContact(), contact.IsCustom);
                    if (-1 != contactID)
                    {
                        UpdateOneContact(conn, contactID, contact.ToDirectoryContact());

                        UpdateDevices(conn, contactID, contact.ToDirectoryContact().LdapDevice);
                    }
                    else
                    {
                        ret = false;
                    }
                    conn.Close();

                }
            }
            catch (System.Exception e)
            {
                ret = false;
                LogManager.Exception(e);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return ret;
        }

        /// <summary>
        /// Adds one to a local contact's dial count. Once the count is above 0, the contact appears
        /// in the frequent list, so going from 0 to 1 makes it frequent and 4 becomes 5. It returns
        /// false only when an exception is logged.
        /// </summary>
        public bool IncreaseLocalDialCount(ContactInfo contact)
        {
            bool ret = true;

            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();

                    SQLiteCommand qcmd = conn.CreateCommand();
                   
                    if ( ( String.IsNullOrEmpty(contact.LDAPXmppJid))||("(null)".Equals(contact.LDAPXmppJid.ToLower().Trim()) ))
                    {
                        qcmd.CommandText = string.Format(m_strQueryDialCountCommand, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.LDAPUserName));
                    }
                    else
                    {
                        qcmd.CommandText = string.Format(m_strQueryDialCountCommand_JID, ContactsTableName);
                        qcmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", contact.LDAPXmppJid));
                    }
                    
                    int i = 1;
                    if (true == contact.IsCustom)
                    {
                        qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    }
                    else
                    {
                        i = 0;
                        qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    }
                    SQLiteDataReader rdr = qcmd.ExecuteReader();
                    // Stays at -1 when no row matches, so a missing contact is handled the same
                    // way as a non-local one.
                    int DialCount = -1;
                    if (rdr.Read())
                    {
                        DialCount = rdr.GetInt32(rdr.GetOrdinal("LOCAL_DialCount"));
                    }
                    rdr.Close();
                    // Only local contacts are counted. The early return still releases the lock in
                    // finally and closes the connection through using, and the method reports
                    // success.
                    if (DialCount < 0)
                    {
                        return true;
                    }
                    ++DialCount;
                    SQLiteCommand ucmd = conn.CreateCommand();
                    if ((String.IsNullOrEmpty(contact.LDAPXmppJid)) || ("(null)".Equals(contact.LDAPXmppJid.ToLower().Trim())))
                    {
                        ucmd.CommandText = string.Format(m_strUpdateDialCountCommand, ContactsTableName);
                        ucmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.LDAPUserName));
                    }
                    else
                    {
                        ucmd.CommandText = string.Format(m_strUpdateDialCountCommand_JID, ContactsTableName);
                        ucmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", contact.LDAPXmppJid));
                    }
                    ucmd.Parameters.Add(new SQLiteParameter("@LOCAL_DialCount", DialCount));
                    ucmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
                    ucmd.ExecuteNonQuery();

                    conn.Close();
                }
            }
            catch (Exception e)
            {
                ret = false;
                LogManager.Exception(e);
            }
            finally
            {
                SQLiteDBProvider.Lock.ReleaseWriteLock();
            }
            return ret;
        }
        #endregion  // Interface implementation

        #region Private functions

        /// <summary>
        /// Runs on the caller's connection under the caller's lock. The table name comes from the
        /// current user name.
        /// </summary>
        private void EnsureContactsTable(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = String.Format(m_strCreateContactsTableCommand, ContactsTableName);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        /// <summary>
        /// Same as EnsureContactsTable, for the devices table.
        /// </summary>
        private void EnsureDevicesTable(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(m_strCreateDeviceTableCommand, DevicesTableName);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        private void EnsureServerTable(SQLiteConnection conn)
        {
        }

        /// <summary>
        /// Returns the ID of the first row matching the key and the isCustom flag, or -1 when none
        /// matches. It takes no lock and runs inside any transaction the caller has open on conn.
        /// </summary>
        private int GetContactID(SQLiteConnection conn, DirectoryContact contact, bool isCustom)
        {
            SQLiteCommand qcmd = conn.CreateCommand();
            // no JID, use the user name
            if ((String.IsNullOrEmpty (contact.ldapXmppJid)) || ("(null)".Equals(contact.ldapXmppJid.ToLower().Trim())))
            {
                qcmd.CommandText = string.Format(m_strQuerySpecificContactsCommand, ContactsTableName);
                qcmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.ldapUserName));
            }
            else
            {
                qcmd.CommandText = string.Format(m_strQuerySpecificContactsCommand_JID, ContactsTableName);
                qcmd.Parameters.Add(new SQLiteParameter("@LDAP_XmppJid", contact.ldapXmppJid));
            }
                
            int i = 1;
            if (true == isCustom)
            {
                qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
            }
            else
            {
                i = 0;
                qcmd.Parameters.Add(new SQLiteParameter("@IsCustom", i));
            }
            SQLiteDataReader rdr = qcmd.ExecuteReader();
            int id = -1;
            if (rdr.Read())
            {
                id = rdr.GetInt32(rdr.GetOrdinal("ID"));
            }
            rdr.Close();

            return id;
        }

        /// <summary>
        /// Inserts one contact row and returns the number of affected rows, which is 1 on success,
        /// not the new ID. Callers get the ID afterwards through GetContactID.
        /// </summary>
        private int InsertOneContact(SQLiteConnection conn, DirectoryContact contact, bool isCustom)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(m_strInsertContactCommand, ContactsTableName);
            int iValue = -1;

            cmd.Parameters.Add(new SQLiteParameter("@GAB_SystemName", contact.gabSystemName));
            cmd.Parameters.Add(new SQLiteParameter("@GAB_IPAddress", contact.gabipAddr));
            cmd.Parameters.Add(new SQLiteParameter("@GAB_E164Ext", contact.gabe164Ext));

            cmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.ldapUserName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Title", contact.ldapTitle));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Location", contact.ldapLocation));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_PhoneNumber", contact.ldapPhoneNum));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Email", contact.ldapEmail));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Account", contact.ldapAccount));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Domain", contact.ldapDomain));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_FirstName", contact.ldapFirstName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_LastName", contact.ldapLastName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Department", contact.ldapDept));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Guid", contact.ldapGuid));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_XMPPJid", contact.ldapXmppJid));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_IsGroup", contact.ldapIsGroup));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_GroupName", contact.ldapGroupName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_GroupID", contact.ldapGroupID));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_DeviceURI", contact.ldapDeviceURI));

            // The int is boxed into the parameter at this point, so later changes to iValue do not
            // affect it. Every new row therefore starts at -1, custom rows too, and
            // SetLocalContact then raises it to 0.
            cmd.Parameters.Add(new SQLiteParameter("@LOCAL_DialCount", iValue));
            if (true == isCustom)
            {
                iValue = 1;
                cmd.Parameters.Add(new SQLiteParameter("@IsCustom", iValue));
            }
            else
            {
                iValue = 0;
                cmd.Parameters.Add(new SQLiteParameter("@IsCustom", iValue));
            }
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the contact row only. The callers remove its devices through DeleteDevices in
        /// the same call.
        /// </summary>
        private int DeleteContact(SQLiteConnection conn, int contactID)
        {
            int ret = 0;

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(m_strDeleteContactCommand, ContactsTableName);

            SQLiteParameter parameter1 = new SQLiteParameter("@contactID", DbType.Int32);
            parameter1.Value = contactID;
            cmd.Parameters.Add(parameter1);
            ret = cmd.ExecuteNonQuery();

            return ret;
        }

        /// <summary>
        /// Rewrites the directory fields of row contactID and returns the number of affected rows.
        /// The count and the IsCustom flag keep their stored values.
        /// </summary>
        private int UpdateOneContact(SQLiteConnection conn, int contactID, DirectoryContact contact)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(m_strUpdateContactCommand, ContactsTableName);
            cmd.Parameters.Add(new SQLiteParameter("@GAB_SystemName", contact.gabSystemName));
            cmd.Parameters.Add(new SQLiteParameter("@GAB_IPAddress", contact.gabipAddr));
            cmd.Parameters.Add(new SQLiteParameter("@GAB_E164Ext", contact.gabe164Ext));

            cmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.ldapUserName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Title", contact.ldapTitle));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Location", contact.ldapLocation));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_PhoneNumber", contact.ldapPhoneNum));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Email", contact.ldapEmail));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Account", contact.ldapAccount));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Domain", contact.ldapDomain));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_FirstName", contact.ldapFirstName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_LastName", contact.ldapLastName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Department", contact.ldapDept));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Guid", contact.ldapGuid));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_XMPPJid", contact.ldapXmppJid));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_IsGroup", contact.ldapIsGroup));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_GroupName", contact.ldapGroupName));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_GroupID", contact.ldapGroupID));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_DeviceURI", contact.ldapDeviceURI));

            SQLiteParameter parameter1 = new SQLiteParameter("@contactID", DbType.Int32);
            parameter1.Value = contactID;
            cmd.Parameters.Add(parameter1);

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes one device row for the contact. Call history starts as "(null)" and
        /// DateTime.MinValue ticks, which is 0, and the device type as "(null)". UpdateDevices then
        /// restores earlier call history where it applies.
        /// </summary>
        private int InsertOneDevice(SQLiteConnection conn, int contactID, LdapDevice device)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(m_strInsertDeviceCommand, DevicesTableName);

            SQLiteParameter parameter1 = new SQLiteParameter("@contactID", DbType.Int32);
            parameter1.Value = contactID;
            cmd.Parameters.Add(parameter1);

            cmd.Parameters.Add(new SQLiteParameter("@ResourceName", device.resourceName));
            cmd.Parameters.Add(new SQLiteParameter("@CommonUniqueID", device.commonUniqueId));
            cmd.Parameters.Add(new SQLiteParameter("@IPAddress", device.ipAddr));
            cmd.Parameters.Add(new SQLiteParameter("@E164Ext", device.e164Ext));
            cmd.Parameters.Add(new SQLiteParameter("@H323Alias", device.h323Alias));
            cmd.Parameters.Add(new SQLiteParameter("@H323URL", device.h323URL));
            // Server defect: sipURL sometimes can be "sip:sip:xxxx@xxxx.com"
            if (device.sipURL.StartsWith("sip:sip:"))
            {
                // Removes the first four characters, so "sip:sip:a@host" is stored as
                // "sip:a@host".
                cmd.Parameters.Add(new SQLiteParameter("@SIPURI", device.sipURL.Substring(4, device.sipURL.Length - 4)));
            }
            else
            {
                cmd.Parameters.Add(new SQLiteParameter("@SIPURI", device.sipURL));
            }

            cmd.Parameters.Add(new SQLiteParameter("@DeviceModel", device.deviceModel));
            cmd.Parameters.Add(new SQLiteParameter("@LastCallType", "(null)"));
            cmd.Parameters.Add(new SQLiteParameter("@LastCallTime", DateTime.MinValue.Ticks));
            cmd.Parameters.Add(new SQLiteParameter("@DeviceType", "(null)"));

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A null device array adds nothing and returns 0. Otherwise it returns the total number of
        /// rows inserted.
        /// </summary>
        private int InsertDevices(SQLiteConnection conn, int contactID, LdapDevice[] devices)
        {
            if (devices == null)
                return 0;

            int ret = 0;

            foreach (LdapDevice device in devices)
            {
                ret += InsertOneDevice(conn, contactID, device);
            }

            return ret;
        }

        /// <summary>
        /// Removes every device row for the contact and returns how many were deleted.
        /// </summary>
        private int DeleteDevices(SQLiteConnection conn, int contactID)
        {
            int ret = 0;

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(m_strDeleteDevicesCommand, DevicesTableName);

            SQLiteParameter parameter = new SQLiteParameter("@contactID", DbType.Int32);
            parameter.Value = contactID;
            cmd.Parameters.Add(parameter);

            ret = cmd.ExecuteNonQuery();

            return ret;
        }

        /// <summary>
        /// Replaces a contact's devices while keeping their call history. For example, with old
        /// devices A (last call at T1) and B, and new devices A and C, the result is A with T1, C
        /// with placeholders, and B gone. The values are restored by resource name alone, so any
        /// other device row with the same name is updated as well. It always returns 0.
        /// </summary>
        private int UpdateDevices(SQLiteConnection conn, int contactID, LdapDevice[] devices)
        {
            // Get current device call information
            List<List<object>> deviceMapInfoList = new List<List<object>>();

            SQLiteCommand cmd = conn.CreateCommand();
            // The contact ID is written into the text through {1}.
            cmd.CommandText = string.Format(m_strQueryDevicesMapInfoCommand, DevicesTableName, contactID);

            SQLiteParameter parameter = new SQLiteParameter("@contactID", DbType.Int32);
            parameter.Value = contactID;
            cmd.Parameters.Add(parameter);

            SQLiteDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                List<object> deviceMapInfo = new List<object>();

                String ResourceName = rdr.GetString(rdr.GetOrdinal("ResourceName"));
                deviceMapInfo.Add(ResourceName);

                String LastCallType = rdr.GetString(rdr.GetOrdinal("LastCallType"));
                deviceMapInfo.Add(LastCallType);

                // If the stored ticks cannot be read as an integer, the saved time falls back to
                // tick 0.
                try
                {
                    DateTime LastCallTime = new DateTime(rdr.GetInt64(rdr.GetOrdinal("LastCallTime")));
                    deviceMapInfo.Add(LastCallTime);
                }
                catch (Exception)
                {
                    deviceMapInfo.Add(new DateTime(0));
                }
                
                deviceMapInfoList.Add(deviceMapInfo);
            }
            rdr.Close();

            // Delete old contact information
            SQLiteCommand delCmd = conn.CreateCommand();
            // Runs the same deletion as DeleteDevices, but on the caller's connection with the ID
            // parameter built above.
            delCmd.CommandText = string.Format(m_strDeleteDevicesCommand, DevicesTableName);          
            delCmd.Parameters.Add(parameter);          
            delCmd.ExecuteNonQuery();

            // Insert new contact information
            InsertDevices(conn, contactID, devices);

            // Update call information for devices
            SQLiteCommand updateCmd = conn.CreateCommand();
            updateCmd.CommandText = string.Format(m_strUpdateDeviceCallInfoCommand, DevicesTableName);

            // Saved entries whose resource name is not among the new devices update no row of this
            // contact.
            foreach (List<object> deviceMapInfo in deviceMapInfoList)
            {
                string resourceName = deviceMapInfo[0] as string;
                string lastCallType = deviceMapInfo[1] as string;
                DateTime lastCallTime = (DateTime)deviceMapInfo[2];

                //update map info
                updateCmd.Parameters.Clear();
                updateCmd.Parameters.Add(new SQLiteParameter("@ResourceName", resourceName));
                updateCmd.Parameters.Add(new SQLiteParameter("@LastCallType", lastCallType));
                updateCmd.Parameters.Add(new SQLiteParameter("@LastCallTime", lastCallTime.Ticks));

                updateCmd.ExecuteNonQuery();
            }
            
            return 0;
        }

        /// <summary>
        /// Reads every device row for one contact into DeviceInfo objects, using the caller's
        /// connection, which may still have a contacts reader open. When DeviceModel, LastCallTime
        /// or DeviceType cannot be read, it falls back to "(null)", tick 0 and DeviceType.NULL.
        /// </summary>
        private DeviceInfo[] SearchDevicesForContact(SQLiteConnection conn, int contactID)
        {
            List<DeviceInfo> deviceList = new List<DeviceInfo>();

            SQLiteCommand qcmd2 = conn.CreateCommand();
            qcmd2.CommandText = string.Format(m_strQueryDevicesCommand, DevicesTableName, contactID);

            SQLiteDataReader rdr2 = qcmd2.ExecuteReader();
            while (rdr2.Read())
            {

                DeviceInfo device = new DeviceInfo();
                device.ResourceName = rdr2.GetString(rdr2.GetOrdinal("ResourceName"));
                device.CommonUniqueID = rdr2.GetString(rdr2.GetOrdinal("CommonUniqueID"));
                device.IPAddress = rdr2.GetString(rdr2.GetOrdinal("IPAddress"));
                device.E164Ext = rdr2.GetString(rdr2.GetOrdinal("E164Ext"));
                device.H323Alias = rdr2.GetString(rdr2.GetOrdinal("H323Alias"));
                device.H323URL = rdr2.GetString(rdr2.GetOrdinal("H323URL"));
                device.SIPURI = rdr2.GetString(rdr2.GetOrdinal("SIPURI"));
                
                try
                {
                    device.DeviceModel = rdr2.GetString(rdr2.GetOrdinal("DeviceModel"));
                }
                catch (Exception e)
                {
                    device.DeviceModel = "(null)";
                }

                // LastCallType has no fallback, so a read failure here is passed up to the search
                // method that called this one.
                device.LastCallType = DeviceInfo.ParseLastCallTypeString(rdr2.GetString(rdr2.GetOrdinal("LastCallType")));
                
                try
                {
                    device.LastCallTime = new DateTime(rdr2.GetInt64(rdr2.GetOrdinal("LastCallTime")));
                }
                catch (Exception e)
                {
                    device.LastCallTime = new DateTime(0);
                }
                
                try
                {
                    device.DeviceType = DeviceInfo.ParseDeviceTypeString(rdr2.GetString(rdr2.GetOrdinal("DeviceType")));
                }
                catch (Exception e)
                {
                    device.DeviceType = DeviceType.NULL;
                }
                
                deviceList.Add(device);
            }
            rdr2.Close();

            return deviceList.ToArray();
        }

        #endregion
    }
}
