/*
 * Obsolete handler signature taking a sender and TaskEventArgs.
 */
using System;

namespace TORVATRA.Unity
{
	[Obsolete("use TORVATRA.Unity.SdkPlugin instead.")]
	public delegate void TaskEventHandler(object sender, TaskEventArgs e);
}
