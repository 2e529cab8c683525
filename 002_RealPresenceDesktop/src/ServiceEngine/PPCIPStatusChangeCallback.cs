using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
	/// <summary>
	/// 用于PPCIP模块状态变化的回调
	/// </summary>
	/// <param name="status"></param>
	/// <param name="reason"></param>
	delegate void PPCIPStatusChangeCallback(PPCIPStatus status, PPCIPError reason);
}
