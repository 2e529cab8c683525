namespace RealPresenceDesktop.XMLAPI.schema
{
    /// <summary>
    /// Result code of a directory (LDAP) operation.
    /// </summary>
    public enum DirectoryServiceErrorCode
    {
        directoryServiceErrorCodeSuccess,
        directoryServiceErrorCodeRegistrationFail,
        directoryServiceErrorCodeAuthenticationFail,
        directoryServiceErrorCodeCommunicationFail,
        directoryServiceErrorCodeCancelled
    }

    /// <summary>
    /// Directory operation a DirectoryServiceNotifyReq reports on.
    /// </summary>
    public enum DirectoryServiceOperationType
    {
        directoryServiceOperationTypeNotify,
        directoryServiceOperationTypeRegister,
        directoryServiceOperationTypeUnregister
    }

    /// <summary>
    /// Settings the call engine binds the directory server with. Two configs are equal when every
    /// setting is equal, so an unchanged provision result does not bind again.
    /// </summary>
    public class LdapConfig
    {
        public string serverType { get; set; }
        public string serverAddressDirectory { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string baseDN { get; set; }
        public string deviceDN { get; set; }
        public bool bUsingSSL { get; set; }
        public string ldapAuthenticationType { get; set; }
        public int expireTime { get; set; }

        public override bool Equals(object obj)
        {
            LdapConfig other = obj as LdapConfig;
            if (other == null)
            {
                return false;
            }

            return serverType == other.serverType
                && serverAddressDirectory == other.serverAddressDirectory
                && userName == other.userName
                && password == other.password
                && baseDN == other.baseDN
                && deviceDN == other.deviceDN
                && bUsingSSL == other.bUsingSSL
                && ldapAuthenticationType == other.ldapAuthenticationType
                && expireTime == other.expireTime;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (string value in new string[] { serverType, serverAddressDirectory, userName, password, baseDN, deviceDN, ldapAuthenticationType })
            {
                hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
            }

            hash = hash * 31 + bUsingSSL.GetHashCode();
            hash = hash * 31 + expireTime;
            return hash;
        }
    }

    /// <summary>
    /// One endpoint of a directory contact.
    /// </summary>
    public class LdapDevice
    {
        public string resourceName { get; set; }
        public string commonUniqueId { get; set; }
        public string ipAddr { get; set; }
        public string e164Ext { get; set; }
        public string h323Alias { get; set; }
        public string h323URL { get; set; }
        public string sipURL { get; set; }
        public string deviceModel { get; set; }
    }

    /// <summary>
    /// A contact found in the directory (or in the global address book, the gab fields), with its
    /// endpoints.
    /// </summary>
    public class DirectoryContact
    {
        public string gabSystemName { get; set; }
        public string gabipAddr { get; set; }
        public string gabe164Ext { get; set; }
        public string ldapUserName { get; set; }
        public string ldapTitle { get; set; }
        public string ldapLocation { get; set; }
        public string ldapPhoneNum { get; set; }
        public string ldapEmail { get; set; }
        public string ldapAccount { get; set; }
        public string ldapDomain { get; set; }
        public string ldapFirstName { get; set; }
        public string ldapLastName { get; set; }
        public string ldapDept { get; set; }
        public string ldapGuid { get; set; }
        public string ldapXmppJid { get; set; }
        public string ldapIsGroup { get; set; }
        public string ldapGroupName { get; set; }
        public string ldapGroupID { get; set; }
        public string ldapDeviceURI { get; set; }
        public LdapDevice[] LdapDevice { get; set; }
    }

    /// <summary>
    /// A group of the directory.
    /// </summary>
    public class DirectoryGroup
    {
        public string groupID { get; set; }
        public string groupName { get; set; }
    }
}
