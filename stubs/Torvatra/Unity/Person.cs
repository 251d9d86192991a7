// Stand-in for the platform SDK's person (profile) entry. Part of the plain sign-in/billing stand-in.
using System;

namespace TORVATRA.Unity
{
	public class Person
	{
		/// <summary>
		/// Profile fields a query can ask for.
		/// </summary>
		public enum Fields
		{
			Id,
			Nickname,
			AboutMe,
			Addresses,
			Birthday,
			Age,
			Gender,
			BloodType,
			HasApp,
			UserType,
		}

		public string id { get; set; }
		public string nickname { get; set; }
		public string aboutMe { get; set; }
		public DateTime birthday { get; set; }
		public Address addresses { get; set; } = new Address();
		public string gender { get; set; }
		/// <summary>
		/// Empty when the user keeps the age private.
		/// </summary>
		public string age { get; set; } = string.Empty;
		public string bloodType { get; set; }
		public string userType { get; set; }
		public bool hasApp { get; set; }
	}
}
