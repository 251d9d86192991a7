/*
 * Obsolete mode enum starting at 1: Release=2, GuestSandbox=3, GuestRelease=4.
 */
using System;

namespace TORVATRA.Unity
{
	[Obsolete("use TORVATRA.Unity.SdkPlugin instead.")]
	public enum DevelopmentMode
	{
		Sandbox = 1,
		Release,
		GuestSandbox,
		GuestRelease
	}
}
