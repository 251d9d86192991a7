/*
 * WebGL movie player whose callbacks, load flags and load stream are all static, so every instance
 * shares them. Building an instance resets the flags, clears every stored callback and disposes
 * any pending load stream. Play combines the caller's completion action with OnLoadHome inside its
 * own scope.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class MoviePlayerForWebGL : MoviePlayerBase
    {
		#region 動画プレイヤー共通

		/// <summary>
		/// Static, so clearing from any instance affects every other instance.
		/// </summary>
		private static System.Action _callBackLoaded = null;
		private static System.Action _callBackStartPv = null;
		private static System.Action _callBackPausePv = null;
		private static System.Action _callBackUpdatePv = null;
		private static System.Action _callBackEndPv = null;

		#endregion

        private static bool                   isLoaded = false;
        private static bool                   isPlaying = false;
        
        public MoviePlayerForWebGL(SceneModel model) : base(model){
            // Each new instance resets the shared static state, including work left by an earlier
            // instance.
            InitializeField();
		}

        public void Play(string src, Action onLoaded, Action onStart, Action onPause, Action onUpdate, Action onCompleted){
            // With no completion action given, OnLoadHome becomes the whole completion action.
            if (null == onCompleted){
                onCompleted = OnLoadHome;
            }
            else{
                // Delegate combination appends OnLoadHome, so it runs after the caller's
                // completion action.
                onCompleted += OnLoadHome;
            }
		}

        private void InitializeField()
		{
            isPlaying = false;
			isLoaded = false;
            Clear();
		}
		
        private static IDisposable              _loadStream = null;
        
        private static void Clear(){
            _callBackLoaded = null;
            _callBackStartPv = null;
            _callBackPausePv = null;
            _callBackUpdatePv = null;
            _callBackEndPv = null;

            // The stream is disposed before the field is cleared, so a pending load subscription
            // does not outlive the reset.
            _loadStream?.Dispose();
            _loadStream = null;
		}
        
    }
}
