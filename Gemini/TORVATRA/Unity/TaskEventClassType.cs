/*
 * Obsolete class codes: dialogs run 257 to 263, and Splash restarts at 272.
 */
using System;

namespace TORVATRA.Unity
{
	[Obsolete("use TORVATRA.Unity.SdkPlugin instead.")]
	public enum TaskEventClassType
	{
		ProfileDialog = 257,
		InviteDialog,
		PaymentDialog,
		SettingDialog,
		SupportDialog,
		InquiryDialog,
		PointDialog,
		Splash = 272,
		MainMenu
	}
}
