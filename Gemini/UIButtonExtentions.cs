/*
 * Extension methods that hook actions to Button presses through UniRx streams. Plain clicks pass
 * through ThrottleFirst with a fixed 100 ms window and play a system sound through AudioManager
 * before the action, except in the NoSe variants. The subscriptions are tied to the button with
 * AddTo, and optionally to a CompositeDisposable as well. Async handlers built by MakeClickEvent
 * disable the button until their task ends and log any exception. Long presses start the
 * OnLongPointerDown coroutine on each press, which fires the action only if a touch stays down and
 * inside the drag threshold for the interval; long presses are ignored while a tutorial is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Resource.Sound;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Gemini
{
	/// <summary>
	/// Buttonに登録する拡張メソッドを定義してます
	/// </summary>
	public static class UIButtonExtentions
	{
		/// <summary>
		/// After a click is passed on, further clicks within this window are dropped by every click
		/// stream here.
		/// </summary>
		private static readonly double DISABLED_MILLISECONDS = 100;
		private static readonly TimeSpan DISABLED_TIMESPAN = TimeSpan.FromMilliseconds( DISABLED_MILLISECONDS );

		public static Button OnLongClick( this Button btn, Action<Button> action, float interval = 0.5f, bool ignoreButtonInteractable = false )
		{
			// Each pointer-down starts a fresh OnLongPointerDown coroutine, and the action and
			// Button sound run only if it reaches its end. The empty Subscribe is what activates
			// the chain.
			btn.OnLongPointerDownAsObservable( 0, ignoreButtonInteractable )
				.Where( _ => !TutorialInfo.Instance.IsTutorialActive() )
				.SelectMany( _ => OnLongPointerDown( () =>
					 {
						 action?.Invoke( btn );
						 SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( SystemSE.Button, 1.0f );
					 },
					 interval )
				).Subscribe( _ => { } )
				.AddTo( btn );
			return btn;
		}

		public static Button OnLongCancelClick( this Button btn, Action<Button> action, float interval = 0.5f, bool ignoreButtonInteractable = false )
		{
			// Same as OnLongClick, except that the Cancel sound plays.
			btn.OnLongPointerDownAsObservable( 0, ignoreButtonInteractable )
				.Where( _ => !TutorialInfo.Instance.IsTutorialActive() )
				.SelectMany( _ => OnLongPointerDown( () =>
					 {
						 action?.Invoke( btn );
						 SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( SystemSE.Cancel, 1.0f );
					 },
					 interval )
				).Subscribe( _ => { } )
				.AddTo( btn );
			return btn;
		}

		public static Button OnLongClick( this Button btn, Action<Button> action, CompositeDisposable disposables, float interval = 0.5f, bool ignoreButtonInteractable = false )
		{
			// Added to both the button and disposables, so the long press stops at whichever of
			// the two is disposed first.
			btn.OnLongPointerDownAsObservable( 0, ignoreButtonInteractable )
				.Where( _ => !TutorialInfo.Instance.IsTutorialActive() )
				.SelectMany( _ => OnLongPointerDown( () =>
					 {
						 action?.Invoke( btn );
						 SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( SystemSE.Button, 1.0f );
					 },
					 interval )
				).Subscribe( _ => { } )
				.AddTo( btn )
				.AddTo( disposables );
			return btn;
		}

		/// <summary>
		/// Priority 1 makes the compiler pick this overload over lower-priority OnClick overloads
		/// when a call fits both.
		/// </summary>
		[System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
		public static Button OnClick( this Button btn, Action<Button> action, float interval = 0.5f, CompositeDisposable disposables = null )
		{
			// The button itself is passed to the action as its argument.
			var onNext = MakeClickEvent( btn, action, btn, true, SystemSE.Button );

			return BaseOnClick( btn, onNext, interval, disposables );
		}

		[System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
		public static Button OnClick( this Button btn, Func<Button, Task> asyncAction, float interval = 0.5f, CompositeDisposable disposables = null )
		{
			var onNext = MakeClickEvent( btn, asyncAction, btn, true, SystemSE.Button );

			return BaseOnClick( btn, onNext, interval, disposables );
		}

		public static Button OnClickNoSe( this Button btn, Action<Button> action, float interval = 0.5f, CompositeDisposable disposables = null )
		{
			// Same as OnClick, except that useSe is false, so no sound plays.
			var onNext = MakeClickEvent( btn, action, btn, false, SystemSE.Button );

			return BaseOnClick( btn, onNext, interval, disposables );
		}

		public static Button OnClickNoSe( this Button btn, Func<Button, Task> action, float interval = 0.5f, CompositeDisposable disposables = null )
		{
			var onNext = MakeClickEvent( btn, action, btn, false, SystemSE.Button );

			return BaseOnClick( btn, onNext, interval, disposables );
		}

		public static Button OnClickDisposables( this Button btn, Action<Button> action, CompositeDisposable disposables, float interval = 0.5f )
		{
			return OnClick( btn, action, interval, disposables );
		}

		public static Button OnClickDisposables( this Button btn, Func<Button, Task> action, CompositeDisposable disposables, float interval = 0.5f )
		{
			return OnClick( btn, action, interval, disposables );
		}

		/// <summary>
		/// Passes a fixed value to the action instead of the button. The async variant below still
		/// disables the button while its task runs.
		/// </summary>
		public static Button OnClick<T>( this Button btn, Action<T> action, T value, CompositeDisposable disposables = null )
		{
			var onNext = MakeClickEvent( btn, action, value, true, SystemSE.Button );

			var disposable = btn.OnClickAsObservable()
				.ThrottleFirst( DISABLED_TIMESPAN )
				.Subscribe( onNext )
				.AddTo( btn );

			if ( disposables != null )
			{
				disposable.AddTo( disposables );
			}

			return btn;
		}

		/// <summary>
		/// The same as OnClick(action, value), for callers that give the value first.
		/// </summary>
		public static Button OnClick<T>( this Button btn, T value, Action<T> action, CompositeDisposable disposables = null )
		{
			return OnClick( btn, action, value, disposables );
		}

		public static Button OnClick<T>( this Button btn, Func<T, Task> action, T value, CompositeDisposable disposables = null )
		{
			var onNext = MakeClickEvent( btn, action, value, true, SystemSE.Button );

			var disposable = btn.OnClickAsObservable()
				.ThrottleFirst( DISABLED_TIMESPAN )
				.Subscribe( onNext )
				.AddTo( btn );

			if ( disposables != null )
			{
				disposable.AddTo( disposables );
			}

			return btn;
		}

		public static Button OnContinueCountClick( this Button btn, Action<Button> action, SystemSE sType = SystemSE.Button, float interval = 0.5f, bool ignoreButtonInteractable = false )
		{
			var seType = sType;
			// Flag shared by the two subscriptions below: the long press sets it, and pointer up,
			// pointer exit or a non-interactable button clear it.
			var isHeld = false;

			// Updateメソッドを利用しての連続クリック(ぐっと押し続ける)
			btn.UpdateAsObservable()
				.Where( _ => isHeld )
				.TakeUntil( btn.OnPointerUpAsObservable().Do( _ => { isHeld = false; } ) )
				.TakeUntil( btn.OnPointerExitAsObservable().Do( _ => { isHeld = false; } ) )
				.RepeatUntilDestroy( btn )
				.Subscribe( _ =>
				 {
					 // While the flag is set, the action and sound run once per frame, about 60
					 // times a second at 60 fps. Pointer up or exit completes the stream, and
					 // RepeatUntilDestroy subscribes again for the next press.
					 if ( !btn.interactable )
					 {
						 isHeld = false;
						 return;
					 }

					 action?.Invoke( btn );
					 SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( seType, 1 );
				 })
				.AddTo( btn );

			// Update分を動かす仕組みがページ遷移での挙動の違いで使っているので、
			// 上の連続クリック用だけだと、無駄にOnLongPointerDownを動かしているので
			// 表示される時のみ動かす。
			btn.OnLongPointerDownAsObservable( 0, ignoreButtonInteractable )
				.Where( _ => !TutorialInfo.Instance.IsTutorialActive() )
				.SelectMany( _ => OnLongPointerDown( () =>
					 {
						 // Only switches on the repetition; the action itself first runs on the
						 // next Update tick that sees the flag.
						 isHeld = true;
					 },
					 interval )
				).Subscribe( _ => { } )
				.AddTo( btn );
			return btn;
		}

		public static Button OnPush( this Button btn, AudioClip clip, Action<Button> action )
		{
			btn.OnClickAsObservable()
				.ThrottleFirst( DISABLED_TIMESPAN )
				.Subscribe( _ =>
					{
						// Plays the given clip rather than a system sound, or nothing if clip is
						// null; the action runs either way.
						if ( clip != null )
							SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( clip, 1, false );
						action.Invoke( btn );
					}
				).AddTo( btn );
			return btn;
		}

		public static Button OnCancel( this Button btn, Action<Button> action )
		{
			// Uses the Cancel sound instead of Button. There is no disposables parameter, so the
			// subscription lasts until the button is destroyed.
			var onNext = MakeClickEvent( btn, action, btn, true, SystemSE.Cancel );

			btn.OnClickAsObservable()
				.ThrottleFirst( DISABLED_TIMESPAN )
				.Subscribe( onNext )
				.AddTo( btn );
			return btn;
		}

		public static Button OnCancel( this Button btn, Func<Button, Task> action )
		{
			var onNext = MakeClickEvent( btn, action, btn, true, SystemSE.Cancel );

			btn.OnClickAsObservable()
				.ThrottleFirst( DISABLED_TIMESPAN )
				.Subscribe( onNext )
				.AddTo( btn );
			return btn;
		}

		/// <summary>
		/// クリックイベントを作成する
		/// </summary>
		/// <param name="btn"></param>
		/// <param name="action"></param>
		/// <param name="value"></param>
		/// <param name="useSe"></param>
		/// <param name="se"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		private static Action<Unit> MakeClickEvent<T>( Button btn, Action<T> action, T value, bool useSe = true, SystemSE se = SystemSE.Button )
		{
			// The sound plays before the action runs.
			return _ =>
			{
				if ( useSe )
				{
					SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( se, 1 );
				}

				action.Invoke( value );
			};
		}

		/// <summary>
		/// クリックイベントを作成する
		/// </summary>
		/// <param name="btn"></param>
		/// <param name="asyncAction"></param>
		/// <param name="value"></param>
		/// <param name="useSe"></param>
		/// <param name="se"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		private static Action<Unit> MakeClickEvent<T>( Button btn, Func<T, Task> asyncAction, T value, bool useSe = true, SystemSE se = SystemSE.Button )
		{
			// An async lambda converted to Action<Unit> is async void, so the stream does not wait
			// for the task. Repeat clicks are instead held off by turning interactable off, which
			// stops Button from raising onClick until the finally block restores it.
			return async _ =>
			{
				if ( btn != null )
				{
					btn.interactable = false;
				}

				// Exceptions from PlaySe or from the task are logged through GeLogger.Error and do
				// not reach the stream.
				try
				{
					if ( useSe )
					{
						SingletonMonoBehaviour<AudioManager>.Instance.PlaySe( se, 1 );
					}

					await asyncAction.Invoke( value );
				}
				catch ( Exception e )
				{
					GeLogger.Error( e );
				}
				finally
				{
					if ( btn != null )
					{
						btn.interactable = true;
					}
				}
			};
		}

		private static Button BaseOnClick( this Button btn, Action<Unit> onNext, float interval = 0.5f, CompositeDisposable disposables = null )
		{
			// A null button is logged and returned as null without subscribing.
			if ( null == btn )
			{
				GeLogger.Error( new Exception( "target btn is null..." ) );
				return btn;
			}

			IDisposable disposable = null;
			disposable = btn.OnClickAsObservable()
				.ThrottleFirst( DISABLED_TIMESPAN )
				.Subscribe( onNext )
				.AddTo( btn );

			if ( disposables != null )
			{
				disposable.AddTo( disposables );
			}

			return btn;
		}

		private static IEnumerator OnLongPointerDown( Action action, float interval )
		{
			Vector3 startPos = Input.mousePosition;
			// Each loop pass adds one frame's deltaTime to t. The coroutine ends without calling
			// the action when the touch ends, when it leaves the Stationary, Moved or Began phase,
			// or when the mouse position moves more than EventSystem's pixelDragThreshold from its
			// start. With no touches, as with a mouse alone, the first check ends it at once.
			for ( float t = 0; t < interval; t += Time.deltaTime )
			{
				if ( !( Input.touchCount > 0 ) ) // TouchがなくなったらOut
					yield break;
				// StationaryはTouch開始時から動いてないかどうかの状態を表す
				if ( Input.GetTouch( 0 ).phase == TouchPhase.Stationary ||
					 Input.GetTouch( 0 ).phase == TouchPhase.Moved ||
					 Input.GetTouch( 0 ).phase == TouchPhase.Began ) // 指が変わった時
					yield return null;
				else
					yield break;

				var currentPos = Input.mousePosition;
				float dist = Vector3.Distance( startPos, currentPos );
				var threshold = UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold;
				if ( dist > threshold )
				{
					// マウス移動量がdrag判定に入った場合もOut
					yield break;
				}

				yield return null;
			}

			// Reached only when the loop ran through to interval with no early exit.
			action?.Invoke();
		}
	}

	public static class UIToggleExtentions
	{
		public static UnityEngine.UI.Toggle OnValueChange( this UnityEngine.UI.Toggle tgl, Action<UnityEngine.UI.Toggle> act )
		{
			return tgl;
		}
	}
}
