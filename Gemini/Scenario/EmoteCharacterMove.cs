/*
 * Moves an emote character's transform by a screen offset over moveTime, one step per frame in a
 * UniRx micro coroutine, then fires OnCompleted once and clears it. The offset is converted
 * through ScenarioScreenToWorldPosition against the scenario canvas with the "center" anchor.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;

namespace Gemini.Scenario
{
	public class EmoteCharacterMove : CharacterMoveAnimationBase
	{

		private ScenarioMainModel _scenarioMainModel;

        public System.Action OnCompleted { get; set; }
        private IDisposable moveStream = null;

		public EmoteCharacterMove(ScenarioMainModel scenarioMainModel)
		{
			_scenarioMainModel = scenarioMainModel;
		}

		public override void MoveCharacter(Transform transform,float moveTime,Vector2 movePos)
		{
			// A null transform fires OnCompleted immediately but does not clear it.
			if(transform == null)
			{
				OnCompleted?.Invoke();
				return;
			}
			// If a move is already running, it keeps going and this call is dropped.
			if(moveStream == null) moveStream =
			Observable.FromMicroCoroutine(_ => MoveCoroutine(transform,moveTime,movePos))
			.Subscribe(_ =>{});
			
		}

		private IEnumerator MoveCoroutine(Transform transform,float moveTime,Vector2 movePos)
		{
			var canvasRect = _scenarioMainModel.ScenarioCanvas.transform as RectTransform;
			var calcPos = new ScenarioScreenToWorldPosition(_scenarioMainModel).CalcPosition("center",canvasRect,movePos);
			var fromPos = transform.localPosition;
			var toPos = fromPos;

			toPos.x += calcPos.x;
			toPos.y += calcPos.y;

			float timer = 0f;
			Action<float> setPos = (float val) => { transform.localPosition = Vector3.Lerp(fromPos,toPos,val);};

			while(timer < moveTime)
			{
                // A null model ends the coroutine without the snap or the callback. A moveTime of
                // zero or less skips the loop entirely and the transform snaps to the target.
                if (this == null || _scenarioMainModel == null) yield break;

				// Skip mode or a destroyed transform ends the loop early; a living character still
				// snaps to the target and the callback still fires.
				if(_scenarioMainModel.IsSkip || transform == null)
				{
					break;
				}

				timer += TimeNode.Scenario.Delta;
				var val = 0f;
				try
				{
					// Example: moveTime 0.5 and a delta of 0.2 give 0.4, then 0.8, then 1.2, which
					// Vector3.Lerp clamps to the target.
					val = timer / moveTime;
				}
				catch(System.DivideByZeroException e)
				{
					break;
				}
				
				setPos?.Invoke(val);
				yield return null;
			}

			if(transform != null) setPos?.Invoke(1f);
			// The stream is cleared before the callback, so the callback can start a new move.
			moveStream?.Dispose();
			moveStream = null;
			OnCompleted?.Invoke();
            OnCompleted = null;
		}

	}
}
