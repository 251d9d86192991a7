// Stand-in for the platform SDK's query parameter builders: each turns the options set on it into the
// query parameters of a platform call. Part of the plain sign-in/billing stand-in.
using System.Collections.Generic;
using System.Linq;

namespace TORVATRA.Unity
{
	public abstract class QueryParameterBuilder
	{
		/// <summary>
		/// Most entries in one answer; all when null.
		/// </summary>
		public int? count { get; set; }
		/// <summary>
		/// Zero-based index of the first entry in the answer.
		/// </summary>
		public int? startIndex { get; set; }

		public virtual IDictionary<string, string> Build()
		{
			var result = new Dictionary<string, string>();
			if (count.HasValue) { result["count"] = count.Value.ToString(); }
			if (startIndex.HasValue) { result["startIndex"] = startIndex.Value.ToString(); }
			return result;
		}
	}

	public class PeopleQueryParameterBuilder : QueryParameterBuilder
	{
		/// <summary>
		/// Fields the answer fills in; every field when empty.
		/// </summary>
		public List<Person.Fields> fields { get; } = new List<Person.Fields>();

		public override IDictionary<string, string> Build()
		{
			var result = base.Build();
			if (fields.Count > 0)
			{
				result["fields"] = string.Join(",", fields.Distinct().Select(x => x.ToString()));
			}
			return result;
		}
	}

	public class PaymentQueryParameterBuilder : QueryParameterBuilder
	{
	}

	public class InspectionQueryParameterBuilder : QueryParameterBuilder
	{
	}

	public class IgnorelistQueryParameterBuilder : QueryParameterBuilder
	{
	}

	public class ThumbnailQueryParameterBuilder : QueryParameterBuilder
	{
		public Thumbnail.Size? size { get; set; }

		public override IDictionary<string, string> Build()
		{
			var result = base.Build();
			if (size.HasValue) { result["size"] = size.Value.ToString(); }
			return result;
		}
	}
}
