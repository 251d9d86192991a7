/*
 * Plays a movie by URL, handing the address to Unity's Application.OpenURL to open it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	class MoviePlayer : MonoBehaviour
	{
		public static void PlayWithURL(string url){
			Application.OpenURL (url);
		}
		
		public static void Play(System.Action callback = null){
			var option = GeServerAgent.Model.Service.OptionService.Instance.OptionData;
		}
		
		public static void Setup(){
		}
	}
}
