/*
 * Obsolete event codes from Open=257 through Destroy=261.
 */
using System;

namespace TORVATRA.Unity
{
	[Obsolete("use TORVATRA.Unity.SdkPlugin instead.")]
	public enum TaskEventType
	{
		Open = 257,
		Close,
		Cancel,
		Error,
		Destroy
	}
}
