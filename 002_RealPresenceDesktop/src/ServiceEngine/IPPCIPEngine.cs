using System;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
	/// <summary>
	/// 与PPCIP相关的service接口
	/// </summary>
	public interface IPPCIPEngine
	{
		/// <summary>
		/// Connect, share and disconnect results come through this event.
		/// </summary>
		event EventHandler<PPCIPStatusChangedEventArgs> PPCIPStatusChanged;

		/// <summary>
		/// 连接PPCIP端点
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <param name="endpointIp"></param>
		void ConnectPPCIPEndpoint(string userName, string password, string endpointIp);

		/// <summary>
		/// 共享内容到端点
		/// </summary>
		/// <param name="contentHwnd"></param>
		void ShareContentToEndpoint(string contentHwnd, ContentType type);

		/// <summary>
		/// 停止共享内容
		/// </summary>
		void StopShareContent();

		/// <summary>
		/// 断开PPCIP端点连接
		/// </summary>
		void DisconnectPPCIPEndpoint();

        /// <summary>
        /// Checks the endpoint by its IP address.
        /// </summary>
        bool IsOculus(string ip);
	}
}
