using System;
using System.Linq;
using System.Collections.Generic;

namespace TORVATRA.Unity {
	public class RestApiSimplexResult<T> {
		/// <summary>
		/// HTTP ステータスコード。
		/// </summary>
		public int statusCode { get; set; }
		/// <summary>
		/// 取得件数。
		/// </summary>
		public int? totalResults { get; set; }
		/// <summary>
		/// リクエストで指定された件数。
		/// </summary>
		public int? itemsPerPage { get; set; }
		/// <summary>
		/// 取得開始位置。
		/// </summary>
		public int? startIndex { get; set; }
		/// <summary>
		/// エントリに結果が入ります。
		/// </summary>
		public T entry { get; set; }
		/// <summary>
		/// Wraps the single entry in a one-element list. A null entry still gives a list of count 1
		/// holding null, not an empty list.
		/// </summary>
		public static implicit operator RestApiResult<T>(RestApiSimplexResult<T> other)
		{
			return new RestApiResult<T> {
				statusCode = other.statusCode,
				totalResults = other.totalResults,
				itemsPerPage = other.itemsPerPage,
				startIndex = other.startIndex,
				entry = new List<T> { other.entry },
			};
		}
	}


	public class RestApiResult<T> : RestApiSimplexResult<List<T>> 
	{
		/// <summary>
		/// エントリに結果が入ります。
		/// </summary>
		public IEnumerable<T> GetEntry()
		{
			return entry;
		}

		/// <summary>
		/// Get first data in entry. Default when no entry.
		/// </summary>
		public T GetFirstEntry()
		{
			// A null entry list and an empty one both give default(T), so callers can't tell them
			// apart from the result.
			if (entry == null)
				return default(T);
			return entry.FirstOrDefault();
		}

		/// <summary>
		/// Copies the paging fields unchanged and maps each entry. A null entry list stays null
		/// instead of becoming an empty list.
		/// </summary>
		internal RestApiResult<U> Convert<U>(Func<T, U> converter)
		{
			return new RestApiResult<U>
			{
				statusCode = statusCode,
				totalResults = totalResults,
				itemsPerPage = itemsPerPage,
				startIndex = startIndex,
				entry = entry != null ? entry.Select(x => converter(x)).ToList() : null,
			};
		}
	}
}
