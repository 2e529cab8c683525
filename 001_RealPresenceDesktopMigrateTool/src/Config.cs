/*
 * Reads settings from an XML file and writes them as key/value rows into a SQLite preference
 * table. GetConfigFromCMADFile builds a Config whose fields start at defaults and are overwritten
 * by children of the first "Varies" element. MirgeData then creates the table through Initialize,
 * turns the fields into string pairs with GetSettingPair, and in one transaction updates each
 * key's row or inserts one. Both database methods hold the SQLiteDBProvider write lock around
 * their connection and release it in a finally block. Failures surface as exceptions; the Boolean
 * results are true whenever a method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data.SQLite;
using System.IO;

namespace RealPresenceDesktop.MigrateTool
{
    class Config
    {
        /// <summary>
        /// The literal text "(null)" is kept and written to the database when the XML has no
        /// matching element.
        /// </summary>
        public string videoSelectType = "(null)";
        public string videoInput = "(null)";
        public string audioInput = "(null)";
        public string audioOutput = "(null)";
        public string defaultCallrate = "(null)";
        public string cmaUsername = "(null)";
        public string cmaPassword = "(null)";
        public string cmaServerAddress = "";
        /// <summary>
        /// Any value other than "automatic" makes GetSettingPair also write CMA_SERVER_ADDRESS.
        /// </summary>
        public string cmaServerType = "automatic";

        public bool isSavingCMAPassword = false;
        public bool autoAnswer = false;
        public bool isAutoStart = false;
        public bool isUseDefaultCredential = false;
        public bool autoCheckCallto = false;
        public bool autoCheckH323 = false;
        public bool autoCheckSip = false;
        public bool autoAnswerAudioMute = false;
        public bool autoAnswerVideoMute = false;
        public bool autoAudioMuteDialIn = false;
        public bool autoVideoMuteDialIn = false;

        /// <summary>
        /// A flag becomes true only when the element text is exactly "enable"; "disable", empty
        /// text or any other value gives false.
        /// </summary>
        private static String enableStr = "enable";
        private static String disableStr = "disable";

        /// <summary>
        /// A missing file returns a Config with all defaults and no error, while malformed XML
        /// makes doc.Load throw.
        /// </summary>
        public static Config GetConfigFromCMADFile(string xml)
        {
            AppHelper.TraceInfo("get cmad config file from the xml");
            Config cf = new Config();
            if (File.Exists(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xml);
                XmlNode generalNode = null;
                XmlNodeList nodes = doc.GetElementsByTagName("Varies");
                if (nodes != null)
                {
                    // Indexing an empty XmlNodeList returns null rather than throwing, so a file
                    // with no "Varies" element falls through the null check below and keeps the
                    // defaults.
                    generalNode = nodes[0];
                }
                if (generalNode != null)
                {
                    // Unknown element names are ignored, and a repeated element overwrites the
                    // value from an earlier one.
                    foreach (XmlNode node in generalNode.ChildNodes)
                    {
                        if (node.Name == "isRememberPassword")
                        {
                            cf.isSavingCMAPassword = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "generalAutoAnswer")
                        {
                            cf.autoAnswer = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "signinAutoStart")
                        {
                            cf.isAutoStart = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "useCredentialLogin")
                        {
                            cf.isUseDefaultCredential = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "videoSelectCameraType")
                        {
                            cf.videoSelectType = node.InnerText;
                        }
                        else if (node.Name == "specifyVideoInput")
                        {
                            cf.videoInput = node.InnerText;
                        }
                        else if (node.Name == "specifyAudioInput")
                        {
                            cf.audioInput = node.InnerText;
                        }
                        else if (node.Name == "specifyAudioOutput")
                        {
                            cf.audioOutput = node.InnerText;
                        }
                        else if (node.Name == "networkCallRate")
                        {
                            // Prefixes the raw rate, for example "384" becomes "CALLRATE384".
                            cf.defaultCallrate = "CALLRATE" + node.InnerText;
                        }
                        else if (node.Name == "cmadDefaultCallto")
                        {
                            cf.autoCheckCallto = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "cmadDefaultH323")
                        {
                            cf.autoCheckH323 = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "cmadDefaultSip")
                        {
                            cf.autoCheckSip = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "lastUserName")
                        {
                            cf.cmaUsername = node.InnerText;
                        }
                        else if (node.Name == "generalMuteAutoAnswer")
                        {
                            // One element drives both the audio and the video mute flags on
                            // auto-answer.
                            cf.autoAnswerAudioMute = cf.autoAnswerVideoMute = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "generalAudioMuteCallingIn")
                        {
                            cf.autoAudioMuteDialIn = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "generalVideoMuteCallingIn")
                        {
                            cf.autoVideoMuteDialIn = (node.InnerText == enableStr);
                        }
                        else if (node.Name == "cmaServerType")
                        {
                            cf.cmaServerType = node.InnerText;
                        }
                        else if (node.Name == "specCmaServerIpAddress")
                        {
                            cf.cmaServerAddress = node.InnerText;
                        }
                    }
                }
            }
            return cf;
        }

        /// <summary>
        /// Initialize runs and releases its own lock before this method takes the write lock. Any
        /// failure is rethrown as a plain Exception that keeps only the message, so the original
        /// type and stack trace are lost.
        /// </summary>
        public Boolean MirgeData()
        {
            AppHelper.TraceInfo("start to migrate config data to rpd db");
            try
            {
                if (!Initialize())
                {
                    throw new Exception("Initialize preference table failed");
                }

                List<KeyValuePair<String, String>> keyValuePair = GetSettingPair();
                // The write lock is held around the whole transaction. It is released in the
                // finally block below, whether or not an exception is thrown.
                SQLiteDBProvider.Lock.AcquireWriteLock();
                try
                {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    // Commit is reached only after every setting is written; an exception in the
                    // loop skips it.
                    SQLiteTransaction transaction = conn.BeginTransaction();

                    // These three commands are created once and reused for every setting in the
                    // loop.
                    SQLiteCommand queryCmd = conn.CreateCommand();
                    queryCmd.CommandText = m_strSelectOneCommand;

                    SQLiteCommand updateCmd = conn.CreateCommand();
                    updateCmd.CommandText = m_strUpdateOneCommand;

                    SQLiteCommand insertCmd = conn.CreateCommand();
                    insertCmd.CommandText = m_strInsertOneCommand;

                    foreach (KeyValuePair<String, String> setting in keyValuePair)
                    {
                        UpdateOrSaveSetting(queryCmd, updateCmd, insertCmd, setting);
                    }
                    transaction.Commit();
                    conn.Close();
                }
                }
                finally
                {
                    SQLiteDBProvider.Lock.ReleaseWriteLock();
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return true;
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS makes repeated calls harmless. "throw e" rethrows the same
        /// exception but resets its stack trace to this point.
        /// </summary>
        public Boolean Initialize()
        {
            try
            {
                SQLiteDBProvider.Lock.AcquireWriteLock();
                try
                {
                using (SQLiteConnection conn = SQLiteDBProvider.CreateConnection())
                {
                    conn.Open();
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = m_strCreateTableCommand;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    conn.Close();
                }
                }
                finally
                {
                    SQLiteDBProvider.Lock.ReleaseWriteLock();
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return true;
        }

        /// <summary>
        /// Key has no UNIQUE constraint, so one row per key is kept only by the
        /// select-then-update-or-insert logic in UpdateOrSaveSetting.
        /// </summary>
        private static string m_strCreateTableCommand = @"CREATE TABLE IF NOT EXISTS PreferenceTable (
                                            ID INTEGER PRIMARY KEY, 
                                            Key TEXT NOT NULL, 
                                            Value TEXT
                                        ) ";


        private static string m_strSelectAllCommand = @"SELECT * FROM PreferenceTable";
        private static string m_strSelectOneCommand = @"SELECT * FROM PreferenceTable WHERE Key = @Key";
        private static string m_strUpdateOneCommand = @"UPDATE PreferenceTable SET Value = @Value WHERE Key = @Key";
        private static string m_strInsertOneCommand = @"INSERT INTO PreferenceTable (Key, Value) VALUES (@Key, @Value)";

        /// <summary>
        /// Looks the key up and updates every row with that key if any exists, otherwise inserts a
        /// new row. The reader is still open while the update or insert runs on the same
        /// connection.
        /// </summary>
        private void UpdateOrSaveSetting(SQLiteCommand queryCmd, SQLiteCommand updateCmd, SQLiteCommand insertCms, KeyValuePair<String, String> setting)
        {
            queryCmd.Parameters.Add(new SQLiteParameter("@Key", setting.Key));
            using (SQLiteDataReader reader = queryCmd.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    updateCmd.Parameters.Add(new SQLiteParameter("@Value", setting.Value));
                    updateCmd.Parameters.Add(new SQLiteParameter("@Key", setting.Key));
                    updateCmd.ExecuteNonQuery();
                }
                else
                {
                    insertCms.Parameters.Add(new SQLiteParameter("@Value", setting.Value));
                    insertCms.Parameters.Add(new SQLiteParameter("@Key", setting.Key));
                    insertCms.ExecuteNonQuery();
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Booleans become the strings "True" or "False". videoSelectType, cmaUsername and
        /// cmaPassword are read from the XML but are not written here.
        /// </summary>
        private List<KeyValuePair<String, String>> GetSettingPair()
        {
            List<KeyValuePair<String, String>> settings = new List<KeyValuePair<string, string>>();
            

            settings.Add(new KeyValuePair<String, String>("IS_SAVING_CMA_PASSWORD", isSavingCMAPassword ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTOANSWER", autoAnswer ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTO_START_PROGRAM", isAutoStart ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("CMA_INTEGRATED_LOGIN", isUseDefaultCredential ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("VIDEO_INPUT", videoInput));
            settings.Add(new KeyValuePair<String, String>("AUDIO_INPUT", audioInput));
            settings.Add(new KeyValuePair<String, String>("AUDIO_OUTPUT", audioOutput));
            settings.Add(new KeyValuePair<String, String>("DEFAULT_CALL_RATE", defaultCallrate));
            settings.Add(new KeyValuePair<String, String>("AUTO_CHECK_CALLTO_LINK", autoCheckCallto ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTO_CHECK_H323_LINK", autoCheckH323 ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTO_CHECK_SIP_LINK", autoCheckSip ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTO_ANSWER_AUDIO_MUTE", autoAnswerAudioMute ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTO_ANSWER_VIDEO_MUTE", autoAnswerVideoMute ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTO_AUDIO_MUTE_DIAL_IN", autoAudioMuteDialIn ? "True" : "False"));
            settings.Add(new KeyValuePair<String, String>("AUTO_VIDEO_MUTE_DIAL_IN", autoVideoMuteDialIn ? "True" : "False"));

            // With "automatic" no address row is written, so any address already stored in the
            // table is left unchanged.
            if (cmaServerType != "automatic")
            {
                settings.Add(new KeyValuePair<String, String>("CMA_SERVER_ADDRESS", cmaServerAddress));
            }
            return settings;
        }
    }
}
