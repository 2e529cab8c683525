/*
 * Talks to the cloud server over HTTP. It tells whether a URI is the meeting list page by looking
 * at its path, and it verifies a cloud account by sending the email and password as query
 * parameters to the host in MeetingManagementPanel.cloudServer. The check is asynchronous. Its
 * callback runs on the thread that completes the request, not on the caller's thread. The callback
 * gets the JSON "result" value as true or false, or null when the request fails, returns no
 * response, or has a body that cannot be read.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View
{
    public static class CloudUtil
    {
        /// <summary>
        /// 是否为会议预约列表页
        /// </summary>
        public static bool IsMeetingListPage(string uri)
        {
            // The Uri constructor throws on a relative or malformed string, so callers must pass
            // an absolute URI.
            Uri theUri = new Uri(uri);
            return theUri.LocalPath == "/u";
        }

        /// <summary>
        /// Shape of the JSON reply; only the "result" member is read.
        /// </summary>
        [DataContract]
        class CheckPasswordResult
        {
            [DataMember]
            public bool result { get; set; }
        }

        /// <summary>
        /// 校验cloud账户和密码
        /// </summary>
        /// <param name="name">cloud用户名(email)</param>
        /// <param name="password">cloud密码</param>
        /// <param name="callback">回调</param>
        public static void CheckPassword(string name, string password, Action<bool?> callback, int timeoutValue)
        {
            // Both values are escaped, so an '&', '=' or '+' in the email or password cannot split
            // or change the query.
            var str = "http://" + MeetingManagementPanel.cloudServer + "/api/auth/verifyUserAccount?email=" + Uri.EscapeDataString(name) + "&pass=" + Uri.EscapeDataString(password);

            Uri url = new Uri(str);
            var req = ((HttpWebRequest)WebRequest.Create(url));
            req.Timeout = timeoutValue;
            req.BeginGetResponse((result) =>
            {
                WebResponse rsp;
                try
                {
                    rsp = req.EndGetResponse(result);
                }
                catch (WebException ex)
                {
                    LogManager.Exception(ex);
                    // Null tells "could not check" apart from false, which means the server
                    // rejected the account.
                    callback(null);
                    return;
                }
                if (rsp == null)
                {
                    callback(null);
                    return;
                }

                using (Stream newStream = rsp.GetResponseStream())
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CheckPasswordResult));

                    try
                    {
                        // If the reply has no "result" member, the property keeps its default of
                        // false.
                        CheckPasswordResult r = (CheckPasswordResult)serializer.ReadObject(newStream);
                        callback(r.result);
                    }
                    catch (Exception e)
                    {
                        // Any parse error is logged and reported as null, the same as a network
                        // failure.
                        LogManager.Exception(e);
                        callback(null);
                    }

                }
            }, null);
        }
    }
}
