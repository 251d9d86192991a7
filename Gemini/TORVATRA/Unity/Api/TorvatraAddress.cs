/*
 * Holds one formatted address string and converts it to and from the field-style Address; the
 * implicit operator reads other.formatted, so other must not be null.
 */
using System;
using TORVATRA.Unity.Json;

namespace TORVATRA.Unity.Api
{
	[Serializable]
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	[UnityEngine.Scripting.Preserve]
	public class TorvatraAddress
	{
		public string Formatted { get; set; }

		public TorvatraAddress()
		{
		}

		public TorvatraAddress(string formatted)
		{
			Formatted = formatted;
		}


		[UnityEngine.Scripting.Preserve]
		public static implicit operator TorvatraAddress(Address other)
		{
			return new TorvatraAddress(other.formatted);
		}

		public Address Compat()
		{
			return new Address
			{
				formatted = Formatted,
			};
		}
	}
}
