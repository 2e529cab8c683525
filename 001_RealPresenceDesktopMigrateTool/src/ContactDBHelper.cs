/*
 * Writes imported contacts and their devices into per-user SQLite tables. The constructor stores
 * the user name and creates both tables if they are absent. UpdateContacts then inserts every
 * contact as a custom row in one transaction and attaches its devices using the new row's ID.
 * Table names come from the user name, and the shared write lock is taken around each connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;

namespace RealPresenceDesktop.MigrateTool
{
    class ContactDBHelper
    {
        private String m_strLdapUserName;

        /// <summary>
        /// Creating an instance touches the database at once, because Initialize runs here.
        /// </summary>
        public ContactDBHelper(String contactName)
        {
            m_strLdapUserName = contactName;
            Initialize();
        }

        private void Initialize()
        {
            SQLiteDBProvider.Lock.AcquireWriteLock();
            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                conn.Open();
                EnsureContactsTable(conn);
                EnsureDevicesTable(conn);
            }
            SQLiteDBProvider.Lock.ReleaseWriteLock();
        }

        public String DevicesTableName
        {
            get
            {
                if (String.IsNullOrEmpty(m_strLdapUserName))
                {
                    return "DevicesTable";
                }
                else
                {
                    // The name is quoted as an identifier, with any embedded quote doubled. User
                    // bob gives "DevicesTable_bob", and a"b gives "DevicesTable_a""b". A null or
                    // empty name gives the plain DevicesTable.
                    return String.Format("\"{0}_{1}\"", "DevicesTable", m_strLdapUserName.Replace("\"", "\"\""));
                }
            }
        }

        public String ContactsTableName
        {
            get
            {
                if (String.IsNullOrEmpty(m_strLdapUserName))
                {
                    return "ContactsTable";
                }
                else
                {
                    return String.Format("\"{0}_{1}\"", "ContactsTable", m_strLdapUserName.Replace("\"", "\"\""));
                }
            }
        }

        /// <summary>
        /// {0} is filled with a table name through String.Format, because SQL parameters cannot
        /// name tables; the values themselves are bound as parameters.
        /// </summary>
        private static string m_strCreateContactsTableCommand = @"CREATE TABLE IF NOT EXISTS {0} (
               ID INTEGER PRIMARY KEY,GAB_SystemName TEXT,GAB_IPAddress TEXT,GAB_E164Ext TEXT,LDAP_UserName TEXT,
               LDAP_Title TEXT,LDAP_Location TEXT,LDAP_PhoneNumber TEXT,LDAP_Email TEXT,LDAP_Account TEXT,
               LDAP_Domain TEXT,LDAP_FirstName TEXT,LDAP_LastName TEXT,LDAP_Department TEXT,LDAP_Guid TEXT,
               LDAP_XMPPJid TEXT,LDAP_IsGroup TEXT,LDAP_GroupName TEXT,LDAP_GroupID TEXT,LDAP_DeviceURI TEXT,
               LOCAL_DialCount INTEGER,IsCustom INTEGER)";

        private static string m_strCreateDeviceTableCommand = @"CREATE TABLE IF NOT EXISTS {0} (
               ID INTEGER PRIMARY KEY,ContactID INTEGER,ResourceName TEXT,CommonUniqueID TEXT,
               IPAddress Text,E164Ext TEXT,H323Alias TEXT,H323URL TEXT,SIPURI TEXT, DeviceModel TEXT, LastCallType TEXT, LastCallTime INTEGER, DeviceType TEXT)";

        private static string m_strInsertContactCommand = @"INSERT INTO {0} (
               GAB_SystemName,GAB_IPAddress,GAB_E164Ext,LDAP_UserName,LDAP_Title, 
               LDAP_Location,LDAP_PhoneNumber,LDAP_Email,LDAP_Account,LDAP_Domain, 
               LDAP_FirstName,LDAP_LastName,LDAP_Department,LDAP_Guid,LDAP_XMPPJid,
               LDAP_IsGroup,LDAP_GroupName,LDAP_GroupID,LDAP_DeviceURI,LOCAL_DialCount,IsCustom
               ) VALUES (
               @GAB_SystemName,@GAB_IPAddress,@GAB_E164Ext,@LDAP_UserName,@LDAP_Title, 
               @LDAP_Location,@LDAP_PhoneNumber,@LDAP_Email,@LDAP_Account,@LDAP_Domain, 
               @LDAP_FirstName,@LDAP_LastName,@LDAP_Department,@LDAP_Guid,@LDAP_XMPPJid,
               @LDAP_IsGroup,@LDAP_GroupName,@LDAP_GroupID,@LDAP_DeviceURI,@LOCAL_DialCount,@IsCustom)";

        private static string m_strInsertDeviceCommand = @"INSERT INTO {0} (
               ContactID,ResourceName,CommonUniqueID,IPAddress,
               E164Ext,H323Alias,H323URL,SIPURI,DeviceModel,LastCallType,LastCallTime,DeviceType
               ) VALUES (
               @ContactID,@ResourceName,@CommonUniqueID,@IPAddress,
               @E164Ext,@H323Alias,@H323URL,@SIPURI,@DeviceModel,@LastCallType,@LastCallTime, @DeviceType)";

        /// <summary>
        /// Matches rows on both the user name and the custom flag, which is bound as 1 or 0.
        /// </summary>
        private static string m_strQuerySpecificContactsCommand = @"SELECT * FROM {0} WHERE LDAP_UserName = @LDAP_UserName AND IsCustom = @IsCustom";

        private void EnsureContactsTable(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = String.Format(m_strCreateContactsTableCommand, ContactsTableName);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        private void EnsureDevicesTable(SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = String.Format(m_strCreateDeviceTableCommand, DevicesTableName);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        private int InsertOneDevice(SQLiteConnection conn, int contactID, Device device)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = String.Format(m_strInsertDeviceCommand, DevicesTableName);
            SQLiteParameter param = new SQLiteParameter("@contactID", DbType.Int32);
            param.Value = contactID;
            cmd.Parameters.Add(param);
            cmd.Parameters.Add(new SQLiteParameter("@ResourceName", device.resourceNameField));
            cmd.Parameters.Add(new SQLiteParameter("@CommonUniqueID", device.commonUniqueIdField));
            cmd.Parameters.Add(new SQLiteParameter("@IPAddress", device.ipAddrField));
            cmd.Parameters.Add(new SQLiteParameter("@E164Ext", device.e164ExtField));
            cmd.Parameters.Add(new SQLiteParameter("@H323Alias", device.h323AliasField));
            cmd.Parameters.Add(new SQLiteParameter("@H323URL", device.h323URLField));
            // Removes one duplicated scheme prefix: "sip:sip:alice@host" is stored as
            // "sip:alice@host". Any other value is stored as is.
            if(device.sipURLField.StartsWith("sip:sip:"))
            {
                cmd.Parameters.Add(new SQLiteParameter("@SIPURI", device.sipURLField.Substring(4,device.sipURLField.Length-4)));
            }
            else
            {
                cmd.Parameters.Add(new SQLiteParameter("@SIPURI", device.sipURLField));
            }
            cmd.Parameters.Add(new SQLiteParameter("@DeviceModel", device.deviceModel));
            cmd.Parameters.Add(new SQLiteParameter("@LastCallTime", device.lastCallTime));
            cmd.Parameters.Add(new SQLiteParameter("@LastCallType", device.lastCallType));
            cmd.Parameters.Add(new SQLiteParameter("@DeviceType", device.deviceType));
            // Returns the affected row count, 1 for a successful insert.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the total number of rows inserted, or 0 when the list is null.
        /// </summary>
        private int InsertDevices(SQLiteConnection conn, int contactID, List<Device> devices)
        {
            if (devices == null)
            {
                return 0;
            }
            int result = 0;
            foreach (Device device in devices)
            {
                result += InsertOneDevice(conn, contactID, device);
            }
            return result;
        }

        /// <summary>
        /// Returns the ID of the first matching row, or -1 when no row matches.
        /// </summary>
        private int GetContactID(SQLiteConnection conn, Contact contact, Boolean isCustom)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = String.Format(m_strQuerySpecificContactsCommand, ContactsTableName);
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.ldapUserNameField));
            int temp = 1;
            if (isCustom) {
                cmd.Parameters.Add(new SQLiteParameter("@IsCustom", temp));
            }
            else {
                temp = 0;
                cmd.Parameters.Add(new SQLiteParameter("@IsCustom", temp));
            }
            SQLiteDataReader reader = cmd.ExecuteReader();
            int contactID = -1;
            if (reader.Read())
            {
                contactID = reader.GetInt32(reader.GetOrdinal("ID"));
            }
            reader.Close();
            return contactID;
        }

        private int InsertOneContact(SQLiteConnection conn, Contact contact, Boolean isCustom)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = String.Format(m_strInsertContactCommand, ContactsTableName);
            int temp = 0;
            cmd.Parameters.Add(new SQLiteParameter("@GAB_SystemName", contact.gabSystemNameField));
            cmd.Parameters.Add(new SQLiteParameter("@GAB_IPAddress", contact.gabipAddrField));
            cmd.Parameters.Add(new SQLiteParameter("@GAB_E164Ext", contact.gabe164ExtField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_UserName", contact.ldapUserNameField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Title", contact.ldapTitleField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Location", contact.ldapLocationField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_PhoneNumber", contact.ldapPhoneNumField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Email", contact.ldapEmailField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Account", contact.ldapAccountField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Domain", contact.ldapDomainField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_FirstName", contact.ldapFirstNameField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_LastName", contact.ldapLastNameField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Department", contact.ldapDeptField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_Guid", contact.ldapGuidField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_XMPPJid", contact.ldapXmppJidField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_IsGroup", contact.ldapIsGroupField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_GroupName", contact.ldapGroupNameField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_GroupID", contact.ldapGroupIDField));
            cmd.Parameters.Add(new SQLiteParameter("@LDAP_DeviceURI", contact.ldapDeviceURIField));
            // temp is still 0 here, so LOCAL_DialCount is always stored as 0; the reassignments
            // below affect only IsCustom.
            cmd.Parameters.Add(new SQLiteParameter("@LOCAL_DialCount", temp));
            if (isCustom)
            {
                temp = 1;
                cmd.Parameters.Add(new SQLiteParameter("@IsCustom", temp));
            }
            else
            {
                temp = 0;
                cmd.Parameters.Add(new SQLiteParameter("@IsCustom", temp));
            }
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A null list returns false without opening the database, and an empty list commits an
        /// empty transaction and returns true. No existing rows are checked, so importing the same
        /// file twice inserts every contact twice.
        /// </summary>
        public Boolean UpdateContacts(List<Contact> contacts)
        {
            AppHelper.TraceInfo( "start to migrate contacts");
            if(contacts == null)
            {
                return false;
            }
            SQLiteDBProvider.Lock.AcquireWriteLock();
            using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
            {
                conn.Open();
                SQLiteTransaction trans = conn.BeginTransaction();
                foreach(Contact c in contacts)
                {
                    int contactID = -1;
                    InsertOneContact(conn, c, true);
                    // The ID of the row just inserted is taken from the connection, so devices
                    // attach to the new row even with duplicate names.
                    contactID = (int)conn.LastInsertRowId;
                    // A contact with a null device list inserts no device rows.
                    InsertDevices(conn, contactID, c.ldapDeviceField);
                }
                // All contacts and devices from this call become visible together at commit.
                trans.Commit();
                conn.Close();
            }
            SQLiteDBProvider.Lock.ReleaseWriteLock();
            return true;
        }
    }
}
