using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
	/// <summary>
	/// 用于PPCIP模块打日志的回调
	/// </summary>
	/// <param name="logLevel"></param>
	/// <param name="message"></param>
	delegate void PPCIPLogCallback(int logLevel, string message);
}
