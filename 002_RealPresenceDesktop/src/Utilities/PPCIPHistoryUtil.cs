/*
 * Keeps a static in-memory list of PPCIP connection history entries and stores it as an
 * XML-serialized List<PPCIPHistroyItem> in PPCIPHistory.xml under the user app-data folder.
 * Methods that return entries copy them field by field, so callers get detached objects. Each
 * method that changes the list edits _cachedHistories, writes the whole list with SaveHistories,
 * then re-reads it with LoadHistories. New entries go to index 0, so the list runs newest first
 * and RemoveLastOne drops the oldest. Only GetHistories reloads before reading; the other lookups
 * search the cache as it stands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RealPresenceDesktop.Utilities
{
    class PPCIPHistoryUtil
    {
       /// <summary>
       /// Shared by all static methods; a successful LoadHistories replaces it wholesale, and a
       /// missing or unreadable file leaves it as it was.
       /// </summary>
       private static List<PPCIPHistroyItem> _cachedHistories = new List<PPCIPHistroyItem> ();

       public static List<PPCIPHistroyItem> GetHistories()
       {
           List<PPCIPHistroyItem> histories = new List<PPCIPHistroyItem>();
           // Refreshes from disk first; if the file is absent, the current cache is what gets
           // copied.
           LoadHistories();

           foreach (PPCIPHistroyItem item in _cachedHistories)
           {
               // Copying each field means edits to returned items never reach the cache.
               PPCIPHistroyItem ph = new PPCIPHistroyItem();
               ph.Address = item.Address;
               ph.DeviceName = item.DeviceName;
               ph.Username = item.Username;
               ph.PPCIPPassword = item.PPCIPPassword;
               ph.RoomControlPassword = item.RoomControlPassword;
               ph.TimeStamp = item.TimeStamp;
               histories.Add(ph);
           }

           return histories;
       }
       //添加PPCIPHistroyItem
       public static void AddHistory(PPCIPHistroyItem history)
       {
           // Index 0 keeps newest first; there is no duplicate check, so adding an Address already
           // present leaves two entries.
           _cachedHistories.Insert(0, history);
           SaveHistories();
           // The reload makes the cache match what was read back from the file after the save.
           LoadHistories();
       }
       //删除最后一个PPCIPHistroyItem
       public static void RemoveLastOne()
       {
           // On an empty list this is -1, so nothing is removed, but the list is still saved and
           // reloaded.
           int count = _cachedHistories.Count - 1;
           if (count >= 0)
           {
               _cachedHistories.RemoveAt(count);
           }
           SaveHistories();
           LoadHistories();
       }
       //删除指定PPCIPHistroyItem
       public static void RemoveHistory(PPCIPHistroyItem history)
       {
           PPCIPHistroyItem foundHistory = null;
           foreach (PPCIPHistroyItem item in _cachedHistories)
           {
               // Only the first entry with the same Address is removed; the argument's other
               // fields are not compared.
               if (item.Address == history.Address)
               {
                   foundHistory = item;
                   break;
               }
           }
           // With no match, the file is neither written nor reloaded.
           if (foundHistory != null)
           {
               _cachedHistories.Remove(foundHistory);
               SaveHistories();
               LoadHistories();
           }
       }
       //查找指定PPCIPHistroyItemByAddress
       public static PPCIPHistroyItem FindHistoryItemByAddress(string address)
       {
           // Stays null when no Address matches; otherwise it becomes a copy of the first match.
           PPCIPHistroyItem resultItem = null;
           PPCIPHistroyItem foundHistory = null;
           foreach (PPCIPHistroyItem item in _cachedHistories)
           {
               if (item.Address == address)
               {
                   foundHistory = item;
                   break;
               }
           }
           if (foundHistory != null)
           {
               resultItem = new PPCIPHistroyItem();
               resultItem.DeviceName = foundHistory.DeviceName;
               resultItem.Address = foundHistory.Address;
               resultItem.Username = foundHistory.Username;
               resultItem.PPCIPPassword = foundHistory.PPCIPPassword;
               resultItem.RoomControlPassword = foundHistory.RoomControlPassword;
               resultItem.TimeStamp = foundHistory.TimeStamp;
           }
           return resultItem;
       }
       //查找指定PPCIPHistroyItemByDeviceName
       public static List<PPCIPHistroyItem> FindHistoryItemByDeviceName(string deviceName)
       {
           List<PPCIPHistroyItem> foundHistories = new List<PPCIPHistroyItem>();
           PPCIPHistroyItem foundHistory = null;
           foreach (PPCIPHistroyItem item in _cachedHistories)
           {
               // Every matching entry is copied, in cache order (newest first); an empty list
               // means no match.
               if (item.DeviceName == deviceName)
               {
                   foundHistory = new PPCIPHistroyItem();
                   foundHistory.DeviceName = item.DeviceName;
                   foundHistory.Address = item.Address;
                   foundHistory.Username = item.Username;
                   foundHistory.PPCIPPassword = item.PPCIPPassword;
                   foundHistory.RoomControlPassword = item.RoomControlPassword;
                   foundHistory.TimeStamp = item.TimeStamp;
                   foundHistories.Add(foundHistory);
               }
           }
           return foundHistories;
       }
        //更新指定PPCIPHistroyItemDeviceName
       public static PPCIPHistroyItem UpdateHistoryItemDeviceNameByAddress(string deviceName , string address)
       {
           PPCIPHistroyItem resultItem = null;

           PPCIPHistroyItem foundHistory = null;
           foreach (PPCIPHistroyItem item in _cachedHistories)
           {
               if (item.Address == address)
               {
                   foundHistory = item;
                   break;
               }
           }
           if(foundHistory !=null)
           {
               // An existing entry keeps all its other fields; only DeviceName changes.
               foundHistory.DeviceName = deviceName;
               resultItem = foundHistory;
           }
           else
           {
               // An unknown address creates a new front entry with just Address and DeviceName
               // set.
               PPCIPHistroyItem newItem = new PPCIPHistroyItem();
               newItem.Address = address;
               newItem.DeviceName = deviceName;
               _cachedHistories.Insert(0, newItem);
               resultItem = newItem;
           }
           SaveHistories();
           // The returned object is the one edited before this reload; once the cache is replaced
           // by freshly deserialized items, it is no longer part of it.
           LoadHistories();
           return resultItem;
       }
        //读取PPCIPHistory.xml    
       private static void LoadHistories()
       {
           string xmlStr = "";

           try
           {
               string dataFile = GetPPCIPHistoryFile();
               if (File.Exists(dataFile))
               {
                   StreamReader sr = new StreamReader(dataFile);
                   xmlStr = sr.ReadToEnd();
                   sr.Close();
               }
               else
               {
                   // A missing file leaves the cache unchanged.
                   return;
               }
           }
           catch (Exception ex)
           {
               LogManager.Exception(ex);
               return;
           }
           XmlSerializer serializer = new XmlSerializer(typeof(List<PPCIPHistroyItem>));
           using (StringReader reader = new StringReader(xmlStr))
           {
               try
               {
                   // Replaces the whole cache; on a parse failure, including empty text, the error
                   // is logged and the old cache stays.
                   _cachedHistories = (List<PPCIPHistroyItem>)serializer.Deserialize(reader);
               }
               catch (Exception ex)
               {
                   LogManager.Exception(ex);
               }
           }
       }
      //保存信息到PPCIPHistory.xml中
       private static void SaveHistories()
       {
           
           // If serialization failed this is empty, and that empty text is still written to the
           // file.
           string xmlStr = HistoriesToXmlStr();
           try
           {
               string dataFile = GetPPCIPHistoryFile();
               // false means overwrite, so each save replaces the whole file with the current
               // list.
               StreamWriter sw = new StreamWriter(dataFile, false);
               sw.Write(xmlStr);
               sw.Flush();
               sw.Close();
           }
           catch (Exception ex)
           {
               LogManager.Exception(ex);
           }
       }
       //获取PPCIPHistory文件路径
       private static string GetPPCIPHistoryFile()
       {
           // Path.Combine with a single element returns it unchanged; the file name is joined by
           // concatenation with a backslash.
           string filePath = Path.Combine(new[] { SpecialFolderExtention.GetUserAppDataPath(System.Windows.Application.Current) + @"\PPCIPHistory.xml" });
           return filePath;
       }
       //把信息转换成Xml字符串
       private static string HistoriesToXmlStr()
       {
           string xmlStr = ""; ;
           XmlSerializer serializer = new XmlSerializer(typeof(List<PPCIPHistroyItem>));
           using (StringWriter writer = new StringWriter()) 
           {
               try
               {
                   // Exceptions are swallowed here, leaving xmlStr as the empty string.
                   serializer.Serialize(writer, _cachedHistories);
                   xmlStr = writer.ToString();
               }
               catch (Exception)
               {
               }
           }
           return xmlStr;
       }    
    }
}
