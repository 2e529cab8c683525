/*
 * Manages the local ports the application's processes talk over and checks whether they are ready.
 * LoadPortMap fills a static list of eight named ports derived from base numbers and the instance
 * ID, and replaces any port that cannot be bound with one the operating system picks.
 * GetPortNumber loads that list on first use and looks names up in it. WaitServerPortReady polls
 * the system's active TCP or UDP listeners until a port appears, and ConnectToServer retries a TCP
 * connect up to ten times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using RealPresenceDesktop.Properties;
using RealPresenceDesktop.Model.Preference;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Controls;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Mutable record of a named port; LoadPortMap overwrites PortNumber after probing it.
    /// </summary>
    public class PortProperty
    {
        public string PortName;
        public int PortNumber;
        public SocketType Type;
        public PortProperty(string portName, int portNumber, SocketType type)
        {
            this.PortName = portName;
            this.PortNumber = portNumber;
            this.Type = type;
        }
    }

    public static class NetworkUtil
    {
		/// <summary>
		/// Shared by all callers and filled once; entries are then read by position, so the order
		/// of the Add calls in LoadPortMap matters.
		/// </summary>
		static List<PortProperty> portMap = new List<PortProperty>();

        /// <summary>
        /// Number of entries LoadPortMap adds and then probes; it has to equal the count of Add
        /// calls there for ElementAt to cover each entry.
        /// </summary>
        static int PORTCONT = 8;//port used by local network

		static int delta = 50100;

		/// <summary>
		/// Connect to the local host synchronously. This method is used before the connection is established asynchronously.
		/// </summary>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		/// <returns></returns>
		public static Socket ConnectToServer(string ip, int port)
        {
			// Up to 10 attempts with 100 ms between them; after all fail, null is returned. Only
			// SocketException is caught, so an unparsable ip throws FormatException out of the
			// loop.
			Socket socket = null;
            int tried = 0;
			while (tried < 10)
			{
				try
				{
					IPAddress ipAddress = IPAddress.Parse(ip);
					IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					socket.Connect(remoteEP);
					LogManager.Debug("Successfully connected to {0}", socket.RemoteEndPoint);
				}
				catch (SocketException se)
				{
					LogManager.Debug("exception = {0}", se);
					LogManager.Debug("Native code: " + se.NativeErrorCode);
					if (socket != null)
					{
						socket.Close();
						socket = null;
					}
					Thread.Sleep(100);
					tried++;
					continue;
				}
				// Reached only after a successful Connect; the caller owns the returned socket.
				break;
			}

			return socket;
        }

        public static int GetPortNumber(string portName)
        {
            // The first lookup builds the map; afterwards a name that is not found returns -1.
            if (portMap == null || portMap.Count == 0)
            {
                LoadPortMap();
            }
            PortProperty portProperty = portMap.Find((p) => p.PortName == portName);
            if (null != portProperty)
                return portProperty.PortNumber;
            else
                return -1;
        }

        public static bool WaitServerPortReady(int port, int timeout, bool isTCPServer)
        {
            // Polls timeout/100 + 1 times, sleeping 100 ms before each check; e.g. timeout 250
            // gives 3 checks over about 300 ms.
            int timeNum = ((timeout / 100) + 1);
            LocalTXTLogUtil.OpenLogFile();
            for (var i = 0; i < timeNum; i++)
            {
                Thread.Sleep(100);
                LocalTXTLogUtil.WriteLog(string.Format("**--wait for server port ready... Port {0} isTCPServer = {1}", port, isTCPServer));
                LogManager.Debug("**--wait for server port ready... Port {0} isTCPServer = {1}", port, isTCPServer);
                if (true == IsServerPortReady(port, isTCPServer)) return true;
            }
            LocalTXTLogUtil.CloseLogFile();
            return false;
        }

        public static string GetIPAddress()
        {
            if (null != ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo)
            {
                return ModuleContext.Instance.NetworkMonitor.NetworkConnectionInfo.IpAddress;
            }
            return "0.0.0.0";
        }

        /// <summary>
        /// Probes by binding a loopback socket and closing it again, returning the bound port, or
        /// -1 when binding fails. Passing 0 lets the OS choose a free port, which LocalEndPoint
        /// then reports.
        /// </summary>
        public static int CheckIsPortAvailable(int port, SocketType type)
        {
            int occupied_port = port;
            Socket listener;
            IPEndPoint sock = new IPEndPoint(IPAddress.Loopback, occupied_port);
            if (type == SocketType.Stream)
            {
                listener = new Socket(AddressFamily.InterNetwork, type,
                    ProtocolType.Tcp);
            }
            else
            {
                listener = new Socket(AddressFamily.InterNetwork, type,
                    ProtocolType.Udp);
            }

            try
            {
                listener.Bind(sock);
                occupied_port = ((IPEndPoint)listener.LocalEndPoint).Port;
            }
            catch (SocketException)
            {
                occupied_port = -1;
            }
            finally
            {
                listener.Close();
            }

            return occupied_port;
        }

        public static void LoadPortMap()
        {
            // instS is 0 for instance 0 and 1 for any other, so later instances shift most ports
            // by a fixed per-port offset as well as by InstanceID; e.g. InstanceID 2 gives MpToUi
            // 50003 + 1000 + 2 = 51005. LoggingServer and UiToMp add only InstanceID.
            int instS = (ModuleContext.Instance.InstanceID == 0) ? 0 : 1;
            //logging server
            portMap.Add(new PortProperty("LoggingServer", 44444 + ModuleContext.Instance.InstanceID, SocketType.Dgram));
            //user interface to media processor
            portMap.Add(new PortProperty("UiToMp", 50001 + ModuleContext.Instance.InstanceID, SocketType.Stream));
            //media processor to user interface
            portMap.Add(new PortProperty("MpToUi", 50003 + 1000 * instS + ModuleContext.Instance.InstanceID, SocketType.Stream));
            //call control to media processor
            portMap.Add(new PortProperty("CallControlToMp", 50004 + 2000 * instS + ModuleContext.Instance.InstanceID, SocketType.Stream));
            ///media processor to call control
            portMap.Add(new PortProperty("MpToCallControl", 50005 + 6000 * instS + ModuleContext.Instance.InstanceID, SocketType.Stream));
            portMap.Add(new PortProperty("UiToCallControl", 50006 + 4000 * instS + ModuleContext.Instance.InstanceID, SocketType.Stream));
            portMap.Add(new PortProperty("CallControlToUi", 50008 + 5000 * instS + ModuleContext.Instance.InstanceID, SocketType.Stream));
            portMap.Add(new PortProperty("MoveWindow", 50100 + 3000 * instS + ModuleContext.Instance.InstanceID, SocketType.Dgram));


            // Each port that cannot be bound on loopback is swapped for an OS-assigned one; the
            // else branch writes back the same number.
            for (int i = 0; i < PORTCONT; i++)
            {
                int portNumTemp = portMap.ElementAt(i).PortNumber;
                SocketType type = portMap.ElementAt(i).Type;
                if (CheckIsPortAvailable(portNumTemp, type) == -1)
                {
                    // If even the OS-assigned probe fails, the entry becomes -1.
                    portMap.ElementAt(i).PortNumber = CheckIsPortAvailable(0, type);
                }
                else
                {
                    portMap.ElementAt(i).PortNumber = portNumTemp;
                }
			}
            #region
            LocalTXTLogUtil.OpenLogFile();
            for (var i = 0; i < PORTCONT; i++)
            {
                LocalTXTLogUtil.WriteLog(string.Format("**--PortMap... Key: {0} --- Port: {1}", portMap.ElementAt(i).PortName, portMap.ElementAt(i).PortNumber));
                LogManager.Debug("**--PortMap... Key: {0} --- Port: {1}", portMap.ElementAt(i).PortName, portMap.ElementAt(i).PortNumber);
            }
            LocalTXTLogUtil.CloseLogFile();
            #endregion
        }
        #region
        private static bool IsServerPortReady(int port, bool isTCPServer)
        {
            LogManager.Debug("Checking Server Port {0}", port);

            bool isUsed = false;

            // Ready means some listener on any local address uses that port; which process owns it
            // is not checked.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = null;

            if (isTCPServer)
            {
                ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            }
            else
            {
                ipEndPoints = ipGlobalProperties.GetActiveUdpListeners();
            }




            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    isUsed = true;
                    break;
                }
            }

            LogManager.Debug("Server Port {0} is ready = {1}", port, isUsed);

            return isUsed;
        }
        #endregion
    }
}
