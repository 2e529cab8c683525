/*
 * Tracks, through a lazily created singleton, whether four required services (authentication,
 * epctrl, location, meetingCollab) are present and have reported a valid status. IsAllServiceExist
 * checks a service-list response for each name, and GetServiceObjectListForCheck builds one query
 * entry per name. CheckOneServiceValid records each reported status, and IsAllServiceStatusOK
 * becomes true only once all four have been recorded true. ReInitialize resets every status to
 * false.
 */
using RealPresenceDesktop.Model.CCE.RpwsRequest;
using RealPresenceDesktop.Model.CCE.RpwsResponse;
using System.Collections.Generic;


namespace RealPresenceDesktop.ServiceEngine
{
    public class ServiceVersionHelper
    {
        Dictionary<string, bool> serviceNameAndStatusDict;
        public static ServiceVersionHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    // Created on first access to Instance; the constructor sets up the initial
                    // status table.
                    instance = new ServiceVersionHelper();
                }
                return instance;
            }
        }

        private static ServiceVersionHelper instance;

        private ServiceVersionHelper()
        {
            ReInitialize();
        }

        public void ReInitialize()
        {
            // Keys compare case-insensitively, so a response naming "EPCTRL" or "Location" matches
            // "epctrl" or "location".
            serviceNameAndStatusDict = new Dictionary<string, bool>(System.StringComparer.InvariantCultureIgnoreCase)
            {
                {"authentication",false},
                {"epctrl",false},
                {"location",false},
                {"meetingCollab",false}
            };
        }

        public bool IsAllServiceExist(RpwsServiceListResponse response)
        {
            bool ret = true;
            foreach (string serviceName in serviceNameAndStatusDict.Keys)
            {
               // Stops at the first required name that the response lacks.
               if(!response.IsServiceExist(serviceName))
                {
                    //有服务不存在
                    ret = false;
                    break;                   
                }
            }
            return ret;
        }

        public bool CheckOneServiceValid(ServiceVersionResponse response)
        {
            bool ret = true;
            // A service name not in the table leaves the state unchanged and returns true, so
            // unrelated services never fail the check.
            if (serviceNameAndStatusDict.ContainsKey(response.value.service))
            {
                serviceNameAndStatusDict[response.value.service] = response.value.status;
                ret = response.value.status;
            }
                

            return ret;
        }

        public bool IsAllServiceStatusOK()
        {
            bool ret = true;
            foreach (bool status in serviceNameAndStatusDict.Values)
            {
                // False as soon as any required service has not yet reported a true status,
                // including services that have not reported at all since the last reset.
                if (!status)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        public List<ServiceObject> GetServiceObjectListForCheck()
        {
            List<ServiceObject> list = new List<ServiceObject>();
            foreach(string serviceName in serviceNameAndStatusDict.Keys)
            {
                // Every entry carries the same one-element list holding "1".
                ServiceObject so = new ServiceObject(serviceName, new List<string>() { "1" });
                list.Add(so);
            }
            return list;
        }
    }
}
