/*
 * Factory methods on an API object whose AuthLegged is 2. Each builds a request with its HTTP
 * method, path identifiers and paging or target fields already set, and returns it to the caller.
 * Every request is given this instance, so it is bound to the two-legged setting that is
 * overridden at the end.
 */
using System;
using System.Collections.Generic;
using Response = TORVATRA.Unity.ResponseDeleget;
using TORVATRA.Unity.Json;

namespace TORVATRA.Unity.Api
{
	//
	// This class provides wrappers for Batch Api Authentication OAuth Level 2 (2-leg authentication).
	//
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	[UnityEngine.Scripting.Preserve]
	public class TorvatraBatchApi : TorvatraApi
	{
		//
		// [Constructor].
		//
		[UnityEngine.Scripting.Preserve]
		internal TorvatraBatchApi()
		{
		}
		
		// Return to construct "people" request.
		[UnityEngine.Scripting.Preserve]
		public TorvatraPeopleRequest RequestPerson (string pid)
		{
			return new TorvatraPeopleRequest (this) {
				Guid = pid,
				Selector = "@self"
			};
		}
		
		// Return to construct "people" request.
		[UnityEngine.Scripting.Preserve]
		public TorvatraPeopleRequest RequestFriends (string pid)
		{
			// Differs from RequestPerson only in the @friends selector.
			return new TorvatraPeopleRequest (this) {
				Guid = pid,
				Selector = "@friends"
			};
		}
		
		// Return to construct "payment" request.
		[UnityEngine.Scripting.Preserve]
		public TorvatraPaymentRequest RequestPayment(string pid, string paymentId)
		{
			return new TorvatraPaymentRequest(this)
			{
				Method = "GET",
				Guid = pid,
				Selector = "@self",
				AppId = "@app",
				PaymentId = paymentId
			};
		}
		
		// Return to construct "user_texts" request.
		[UnityEngine.Scripting.Preserve]
		public TorvatraInspectionRequest RequestUserText(string userTextId)
		{
			return new TorvatraInspectionRequest(this)
			{
				Method = "GET",
				TextId = userTextId,
				AppId = "@app"
			};
		}
		
		// Return to construct "ignorelist" request.
		[UnityEngine.Scripting.Preserve]
		public TorvatraIgnorelistRequest RequestIgnorelist (string pid, int startIndex, int count)
		{
			return new TorvatraIgnorelistRequest (this) {
				Method = "GET",
				Guid = pid,
				Selector = "@all",
				StartIndex = startIndex,
				Count = count
			};
		}
		
		// Return to construct "ignorelist" request.
		[UnityEngine.Scripting.Preserve]
		public TorvatraIgnorelistRequest CheckIgnoredUserBy (string pid, string target)
		{
			// Unlike RequestIgnorelist, no StartIndex or Count is set; Pid carries the single
			// target to look up under the same @all selector.
			return new TorvatraIgnorelistRequest (this) {
				Method = "GET",
				Guid = pid,
				Selector = "@all",
				Pid = target
			};
		}
		
		[UnityEngine.Scripting.Preserve]
		public TorvatraThumbnailRequest RequestThumbnail (string pid, ThumbnailSize size, bool isAdjustVga)
		{
			var request = new TorvatraThumbnailRequest(this) {
				AppId = "@app"
			};
			// Pid is a collection, so the id is added to it rather than assigned.
			request.Pid.Add(pid);
			request.Size = size;
			request.IsAdjustVga = isAdjustVga;
			return request;
		}
		
		[UnityEngine.Scripting.Preserve]
		public TorvatraMessageRequest PostMessage (string title, string body, List<string> recipients, List<TorvatraUrl> urls)
		{
			// Only Message is set; unlike the other factories here, no Guid or Selector is given.
			return new TorvatraMessageRequest(this) {
				Method = "POST",
				Message = new TorvatraMessage() {
				   Body = body,
				   Title = title, 
				   Recipients = recipients,
				   Urls = urls
				}
			};
		}
		
		/// <summary>
		/// Replaces the base class's three-legged default, so every request built from this object
		/// sees 2.
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		public override int AuthLegged {
			get {
				// Batch requests are two-legged.
				return 2;
			}
		}
	}
}
