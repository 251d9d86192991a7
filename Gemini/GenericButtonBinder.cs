/*
 * Binder whose Bind logs a debug message and subscribes to clicks on button0. The subscription is
 * added to the inherited Disposables, so it is disposed along with them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace Gemini
{
	public class GenericButtonBinder : DefaultBinder
	{
		[SerializeField]
		Button button0;

		[SerializeField]
		AudioClip bgm;

		[SerializeField]
		AudioClip clickSe;
					
		public override void Bind(SceneModel model)
		{
			GeServerAgent.Utility.GeLogger.Debug("GenericButtonBinder Bind start");

			RectTransform rc = this.button0.GetComponent<RectTransform>();
			this.button0.OnClickAsObservable().SelectMany(_ => {return "";}).Subscribe((_)=>
			{
			}).AddTo(Disposables);
		}
	}
}
