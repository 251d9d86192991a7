/*
 * A class attribute naming a prefab, with flags for persistence and asset-bundle origin; the
 * one-argument constructor leaves IsAssetBundle false.
 */
using System;

namespace Gemini
{
	[AttributeUsage (AttributeTargets.Class, Inherited = true)]
	public class PrefabAttribute : Attribute
	{
		public readonly string Name;
		public readonly bool Persistent;
		public readonly bool IsAssetBundle;

		public PrefabAttribute (string name, bool persistent = false, bool isAssetBundle = false)
		{
			this.Name = name;
			this.Persistent = persistent;
			this.IsAssetBundle = isAssetBundle;
		}

		public PrefabAttribute (string name)
		{
			this.Name = name;
			this.Persistent = false;
		}
	}
}
