// Stand-in for the platform SDK's (obsolete) task event of its dialogs. Part of the plain
// sign-in/billing stand-in.
using System;

namespace TORVATRA.Unity
{
	[Obsolete("use TORVATRA.Unity.SdkPlugin instead.")]
	public class TaskEventArgs : EventArgs
	{
	}
}
