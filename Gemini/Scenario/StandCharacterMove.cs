/*
 * Moves a stand image's RectTransform by an offset over moveTime in a UniRx micro coroutine, then
 * fires OnCompleted once and clears it.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;

namespace Gemini.Scenario
{
	public partial class StandCharacterMove : CharacterMoveAnimationBase
	{
		private ScenarioMainModel _scenarioMainModel;

        public System.Action OnCompleted { get; set; }
        private IDisposable moveStream = null;

		public StandCharacterMove(ScenarioMainModel scenarioMainModel)
		{
			_scenarioMainModel = scenarioMainModel;
		}

		public void MoveCharacter(RectTransform rectTransform,float moveTime,Vector2 movePos)
		{
			// A null rect fires OnCompleted at once without clearing it; a call made while a move
			// is running is dropped.
			if(rectTransform == null)
			{
				OnCompleted?.Invoke();
				return;
			}
			if(moveStream == null) moveStream =
			Observable.FromMicroCoroutine(_ => MoveCoroutine(rectTransform,moveTime,movePos))
			.Subscribe(_ =>{});
			
		}

		private IEnumerator MoveCoroutine(RectTransform rectTransform,float moveTime,Vector2 movePos)
		{
			var fromPos = rectTransform.localPosition;
			var toPos = fromPos;
			// The offset is divided by the stand position ratios, the same scaling
			// ScenarioStandLoader.AddLocalPos uses; a ratio of 2 turns 100 into 50.
			toPos.x += movePos.x / Gemini.Config.ScenarioConfig.RatioStandPositionX;
			toPos.y += movePos.y / Gemini.Config.ScenarioConfig.RatioStandPositionY;
			float timer = 0f;
			Action<float> setPos = (float val) => { rectTransform.localPosition = Vector3.Lerp(fromPos,toPos,val);};

			// A moveTime of zero or less skips the loop, and the image snaps straight to the
			// target.
			while(timer < moveTime)
			{
                // A null model ends the coroutine without the snap or the callback, leaving
                // moveStream set.
                if (this == null || _scenarioMainModel == null) yield break;

				if(_scenarioMainModel.IsSkip || rectTransform == null)
				{
					break;
				}

				timer += TimeNode.Scenario.Delta;
				var val = 0f;
				try
				{
					val = timer / moveTime;
				}
				catch(System.DivideByZeroException e)
				{
					break;
				}
				
				setPos?.Invoke(val);
				yield return null;
			}

			// The image snaps to the target if it still exists, then the stream is cleared, then the callback
			// runs once.
			if(rectTransform != null) setPos?.Invoke(1f);
			moveStream?.Dispose();
			moveStream = null;
			OnCompleted?.Invoke();
            OnCompleted = null;
		}

	}
}
