/*
 * Polls the window size and the screen's current resolution every frame. Whenever either differs
 * from the stored values, it stores the new values and raises OnResizeWindow, so the event fires
 * once per change.
 */
using System;
using UnityEngine;
using UniRx;

namespace Gemini.Resource
{
	/// <summary>
	/// ウィンドウのリサイズを検知して、感知イベント
	/// </summary>
	[Prefab("WindowResizeManager", true)]
	public class WindowResizeManager : SingletonMonoBehaviour<WindowResizeManager>
	{
		int screenWidth;
		int screenHeight;
		int currentScreenWidth;
		int currentScrrenHeight;

		public IObservable<Unit> OnResizeWindow => _resizeWindow;
		private Subject<Unit> _resizeWindow = new Subject<Unit>();

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// Storing the sizes here prevents a resize event on the first frame, which would
			// otherwise compare the screen against zeros.
			SetScreenValues();
		}

		/// <summary>
		/// Update
		/// </summary>
		private void Update()
		{
			if (screenWidth != Screen.width || screenHeight != Screen.height
				|| currentScreenWidth != Screen.currentResolution.width || currentScrrenHeight != Screen.currentResolution.height)
			{
				SetScreenValues();
				InvokeResizeWindow();
			}
		}

		/// <summary>
		/// ウィンドウがリサイズされたときの発火イベント
		/// </summary>
		private void InvokeResizeWindow()
		{
			_resizeWindow.OnNext(Unit.Default);
		}

		/// <summary>
		/// スクリーンサイズの変数に、現在のスクリーンサイズを入れる
		/// </summary>
		private void SetScreenValues()
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			currentScreenWidth = Screen.currentResolution.width;
			currentScrrenHeight = Screen.currentResolution.height;
		}
	}
}
