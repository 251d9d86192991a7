using System;
using System.Net;
using System.Collections.Generic;
using TORVATRA.Unity.Json;
using Response = TORVATRA.Unity.ResponseDeleget;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	[UnityEngine.Scripting.Preserve]
	public abstract class TorvatraApi
	{
		#region constructor

		public static int DefaultTimeout { get; set; }
		
		static TorvatraApi()
		{
			// Register importer for id (convert nums from JSON string to int).
			JsonMapper.RegisterImporter<string, int>(x => int.Parse(x));
			JsonMapper.RegisterImporter<int, string>(x => x.ToString());
			
			// The value is in milliseconds, so this gives a 30 second timeout.
			DefaultTimeout = 30000;
		}
		#endregion constructor
		#region public field
		
		// option parameters sent for SocialApi.
		internal IDictionary<string, string> AdditionalParameters { get; set; }

		#endregion public field
		#region protected
		
		[UnityEngine.Scripting.Preserve]
		protected TorvatraApi()
		{
			AdditionalParameters = new Dictionary<string, string>();
		}

		/// <summary>
		/// Subclasses override this to pick the OAuth leg count: 3 here, and 2 in TorvatraBatchApi.
		/// </summary>
		public virtual int AuthLegged
		{
			[UnityEngine.Scripting.Preserve]
			get {
				// Default is three-legged.
				return 3;
			}
		}
		#endregion protected
	}
}
