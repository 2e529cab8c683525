/*
 * Declares a callback delegate that carries a PPCIP status object, plus enums for settings page
 * kinds and music-mode calibration states.
 */
using System;

using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.XMLAPI;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
	#region Delegates

	public delegate void RoomControlStatusCallback(XMLAPI.schema.PPCIPStatus status);

	#endregion
}

namespace RealPresenceDesktop.ViewModel.Setting
{
    #region Enum defines

	/// <summary>
	/// Values are implicit, so H323 is 0 and CloseCaption is 14; inserting a member shifts every
	/// later value.
	/// </summary>
	public enum SettingsPageType
    {
		#region General

		H323,
        SIP,
        CMA,
        Network,
        Preference,
        AV,
		General,
        CloudSetting,
        Camera,
        PPCIP,
		NAT,
		#endregion
		#region Tests

		TestFeatures,
		Profile,
		MusicMode,
		CloseCaption
		#endregion
	}

    /// <summary>
    /// Normal is 0 and the default.
    /// </summary>
    public enum MusicModeCalibrateInfoColor
    {
        Normal,
        Complete,
        NeedReCalibrate
    }
    #endregion
}
