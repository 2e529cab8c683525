/*
 * Parses contact entries from an XML file into Contact objects, each carrying one Device.
 * GetListFromCMADFile finds the first "LocalUser" element and passes each "localUser" child to
 * GetContactFromXMLNode, collecting the results. A missing file or element yields an empty list.
 * Every field starts as the text "(null)", and IsCustom starts as true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data.SQLite;
using System.IO;

namespace RealPresenceDesktop.MigrateTool
{
    class Contact
    {
        public String gabSystemNameField = "(null)";
        public String gabipAddrField = "(null)";
        public String gabe164ExtField = "(null)";
        public String ldapUserNameField = "(null)";
        public String ldapTitleField = "(null)";
        public String ldapLocationField = "(null)";
        public String ldapPhoneNumField = "(null)";
        public String ldapEmailField = "(null)";
        public String ldapAccountField = "(null)";
        public String ldapDomainField = "(null)";
        public String ldapFirstNameField = "(null)";
        public String ldapLastNameField = "(null)";
        public String ldapDeptField = "(null)";
        public String ldapGuidField = "(null)";
        public String ldapXmppJidField = "(null)";
        public String ldapIsGroupField = "(null)";
        public String ldapGroupNameField = "(null)";
        public String ldapGroupIDField = "(null)";
        public String ldapDeviceURIField = "(null)";

        /// <summary>
        /// Stays null for an entry with no child nodes, which InsertDevices treats as zero devices.
        /// </summary>
        public List<Device> ldapDeviceField = null;

        public bool IsCustom = true;
        // Helper function. 

        private static Contact GetContactFromXMLNode( XmlNode contactNode )
        {
            // Address elements (alias, E.164, URLs, IP, unique id) fill this device rather than
            // the contact.
            Contact newContact = new Contact();
            Device device = new Device();
            if (contactNode.HasChildNodes)
            {
                foreach(XmlNode node in contactNode.ChildNodes)
                {
                    // userId, callAddressType, address and callType elements are deliberately
                    // skipped.
                    if(node.Name == "userId")
                    {
                        continue;                        
                    }
                    else if(node.Name == "displayName" && node.InnerText != null)
                    {
                        newContact.ldapUserNameField = node.InnerText;
                        string[] tempStrs = null;
                        // Text containing a space is split on spaces; only the first two words are
                        // used. "Lee, Ann" gives first name "Lee," and last name "Ann", and "Ann
                        // Lee Smith" gives "Ann" and "Lee".
                        if (node.InnerText.Contains(" "))
                        {
                            tempStrs = node.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else if (node.InnerText.Contains(","))
                        {
                            string[] temp = node.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if(temp != null)
                            {
                                tempStrs = new String[2];
                                tempStrs[0] = temp[0] == null ? "" : temp[0];
                                tempStrs[1] = temp.Length < 2 || temp[1] == null ? "" : temp[1];
                            }
                        }
                        if(tempStrs != null)
                        {
                            if(tempStrs[0] != null)
                            {
                                newContact.ldapFirstNameField = tempStrs[0];
                            }
                            if(tempStrs.Length > 1 && tempStrs[1] != null)
                            {
                                newContact.ldapLastNameField = tempStrs[1];
                            }
                        }
                    }
                    else if(node.Name == "callAddressType" && node.InnerText != null)
                    {
                        continue;
                    }
                    else if (node.Name == "h323Alias" && node.InnerText != null)
                    {
                        device.h323AliasField = node.InnerText;
                    }
                    else if (node.Name == "e164Number" && node.InnerText != null)
                    {
                        device.e164ExtField = node.InnerText;
                    }
                    else if(node.Name == "h323URL"  && node.InnerText != null)
                    {
                        device.h323URLField = node.InnerText;
                    }
                    else if(node.Name == "sipURL" && node.InnerText != null)
                    {
                        device.sipURLField = node.InnerText;
                    }
                    else if(node.Name == "ipAddress" && node.InnerText != null)
                    {
                        device.ipAddrField = node.InnerText;
                    }
                    else if (node.Name == "title" && node.InnerText != null)
                    {
                        newContact.ldapTitleField = node.InnerText;
                    }
                    else if(node.Name == "address" && node.InnerText != null)
                    {
                        continue;
                    }
                    else if (node.Name == "phoneNumber" && node.InnerText != null)
                    {
                        newContact.ldapPhoneNumField = node.InnerText;
                    }
                    else if (node.Name == "email" && node.InnerText != null)
                    {
                        newContact.ldapEmailField = node.InnerText;
                    }
                    else if(node.Name == "commUniqueId" && node.InnerText != null)
                    {
                        device.commonUniqueIdField = node.InnerText;
                    }
                    else if(node.Name == "callType")
                    {
                        continue;
                    }
                }
                // Exactly one device is attached whenever the node has children, even if no
                // address element matched.
                newContact.ldapDeviceField = new List<Device>();
                newContact.ldapDeviceField.Add(device);
            }
            return newContact;
        }

        public static List<Contact> GetListFromCMADFile(string xml)
        {
            AppHelper.TraceInfo(String.Format("start to get the contact from file : {0}", xml));
            List<Contact> contacts = new List<Contact>();
            if (File.Exists(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xml);
                XmlNode generalNode = null;
                // Only the first "LocalUser" element is read; indexing an empty list returns null,
                // which the check below handles.
                XmlNodeList nodes = doc.GetElementsByTagName("LocalUser");
                if (nodes != null)
                {
                    generalNode = nodes[0];
                }
                if (generalNode != null)
                {
                    foreach (XmlNode node in generalNode.ChildNodes)
                    {
                        if (node.Name == "localUser")
                        {
                            Contact newContact = Contact.GetContactFromXMLNode(node);
                            contacts.Add(newContact);
                        }
                    }
                }
            }
            return contacts;
        }
    }
}
