// Part of the platform SDK stand-in: the platform's own records (people, friends, ignore lists,
// payments, user texts, activities, messages), kept in memory for this run. The real platform keeps
// them on its servers; the stand-in answers the SDK's calls from here. Payments are never paid here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVATRA.Unity
{
	internal static class Platform
	{
		internal static readonly object Gate = new object();
		internal static readonly Dictionary<string, Person> People = new Dictionary<string, Person>();
		internal static readonly Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
		internal static readonly Dictionary<string, List<string>> Ignorelists = new Dictionary<string, List<string>>();
		internal static readonly Dictionary<string, Payment> Payments = new Dictionary<string, Payment>();
		internal static readonly Dictionary<string, UserText> UserTexts = new Dictionary<string, UserText>();
		internal static readonly List<Activity> Activities = new List<Activity>();
		internal static readonly List<Message> Messages = new List<Message>();
		static long _nextUserId = 10000001;
		static long _nextTextId = 1;

		/// <summary>
		/// Registers a new guest user and gives it the next user id.
		/// </summary>
		internal static Person SignUpGuest()
		{
			lock (Gate)
			{
				var id = (_nextUserId++).ToString();
				var person = new Person
				{
					id = id,
					nickname = "Guest" + id,
					aboutMe = string.Empty,
					userType = "guest",
					hasApp = true,
				};
				People[id] = person;
				Friends[id] = new List<string>();
				Ignorelists[id] = new List<string>();
				return person;
			}
		}

		internal static string NewTextId()
		{
			return (_nextTextId++).ToString();
		}

		internal static string NewPaymentId()
		{
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// A copy of the person with only the asked fields filled in (the id always).
		/// </summary>
		internal static Person Select(Person person, IDictionary<string, string> queryParams)
		{
			string fields;
			if (queryParams == null || !queryParams.TryGetValue("fields", out fields))
			{
				fields = string.Join(",", Enum.GetNames(typeof(Person.Fields)));
			}
			var asked = new HashSet<string>(fields.Split(','));
			var result = new Person { id = person.id };
			if (asked.Contains(nameof(Person.Fields.Nickname))) { result.nickname = person.nickname; }
			if (asked.Contains(nameof(Person.Fields.AboutMe))) { result.aboutMe = person.aboutMe; }
			if (asked.Contains(nameof(Person.Fields.Addresses))) { result.addresses = new Address { formatted = person.addresses.formatted }; }
			if (asked.Contains(nameof(Person.Fields.Birthday))) { result.birthday = person.birthday; }
			if (asked.Contains(nameof(Person.Fields.Age))) { result.age = person.age; }
			if (asked.Contains(nameof(Person.Fields.Gender))) { result.gender = person.gender; }
			if (asked.Contains(nameof(Person.Fields.BloodType))) { result.bloodType = person.bloodType; }
			if (asked.Contains(nameof(Person.Fields.HasApp))) { result.hasApp = person.hasApp; }
			if (asked.Contains(nameof(Person.Fields.UserType))) { result.userType = person.userType; }
			return result;
		}

		/// <summary>
		/// One page of the entries, as the query's startIndex and count ask, with the paging fields.
		/// </summary>
		internal static RestApiResult<T> Page<T>(IEnumerable<T> entries, IDictionary<string, string> queryParams)
		{
			var all = entries.ToList();
			var start = 0;
			var count = all.Count;
			string value;
			if (queryParams != null && queryParams.TryGetValue("startIndex", out value)) { start = Math.Max(0, int.Parse(value)); }
			if (queryParams != null && queryParams.TryGetValue("count", out value)) { count = Math.Max(0, int.Parse(value)); }
			var page = all.Skip(start).Take(count).ToList();
			return new RestApiResult<T>
			{
				statusCode = 200,
				totalResults = all.Count,
				itemsPerPage = page.Count,
				startIndex = start,
				entry = page,
			};
		}

		internal static RestApiResult<T> One<T>(int statusCode, T entry)
		{
			return new RestApiResult<T>
			{
				statusCode = statusCode,
				totalResults = 1,
				itemsPerPage = 1,
				startIndex = 0,
				entry = new List<T> { entry },
			};
		}
	}
}
