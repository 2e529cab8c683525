/*
 * Stores and searches contacts. It maps H.323 E.164, alias or URL addresses and SIP URIs to a user
 * name, saves directory contacts, and searches by pattern, JID or directory entry. It also keeps
 * local, frequent and custom contacts, along with their dial counts.
 */
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
     public interface IContactsTable
    {
        /// <summary>
        /// Each MapToUser method returns a bool and hands the name back through ref, so
        /// strMappedName must be assigned before the call, as C# requires for ref arguments.
        /// </summary>
        bool MapToUserByH323E164(string h323E164, ref string strMappedName);

        bool MapToUserByH323Alias(string h323Alias, ref string strMappedName);

        bool MapToUserByH323Url(string h323Url, ref string strMappedName);

        bool MapToUserBySIPUri(string sipUri, ref string strMappedName);

        // 保存dirContact
        bool UpdateContacts(DirectoryContact[] contacts);

        bool DeleteContacts(ContactInfo[] contacts);

        // 输入参数：(是否首次搜索)
        ContactInfo[] SearchContacts(string pattern, bool isFirstTimeToSearch);

        // 通过jabberID获取contact
        ContactInfo SearchContactByJID(string jid);

        // 通过DirectoryContact链接数据库搜索是否存在
        ContactInfo SearchContactByDirectoryContact(DirectoryContact dc);

        // 是否已经存在该contact
        bool IfContactExist(ContactInfo contact);

        // 通过数据库查询生成的联系人. 保存到数据库
        bool SetLocalContact(ContactInfo contact);

        bool DeGenerationContact(ContactInfo contact);

        // 更新集合信息
        bool UpdateLocalContact(ContactInfo contact);

        ContactInfo [] SearchLocalContacts();

        //返回 本地最频繁联系人信息
        ContactInfo [] SearchLocalFrequentContacts();

        //返回自定义好友
        ContactInfo[] QueryCustomContacts();

        //返回 非自定义好友
        ContactInfo[] QueryUnCustomContacts();

        // 自定义用户呼叫计数++
        bool IncreaseLocalDialCount(ContactInfo contact);
    }
}
