/*
 * Tracks the shown scene and drives scene changes through the parent SceneRoot, publishing current
 * scene, previous scene and load completion as observables. Load pushes each new scene onto a
 * history stack whose top is the scene now showing. HistoryBack pops that top and returns to the
 * entry beneath, by running its back action or loading its flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using Gemini.Resource.Sound;
using UniRx;
using UnityEngine;
using GeServerAgent;
namespace Gemini
{
	public partial class SceneLoaderModel : MonoBehaviour
	{
		private ReactiveProperty<SceneFlag> _currentScene = new ReactiveProperty<SceneFlag>(SceneFlag.None);

		private ReactiveProperty<SceneFlag> _lastScene = new ReactiveProperty<SceneFlag>(SceneFlag.None);

		private Subject<SceneFlag> _loadCompleted = new Subject<SceneFlag>();

		private float _lastLoadedTime;

		private Stack<SceneHistory> _sceneHistories = new Stack<SceneHistory>();

		public float LastLoadedTime => _lastLoadedTime;

		public IObservable<SceneFlag> OnLoadCompleted => _loadCompleted;

		public SceneFlag CurrentScene => _currentScene.Value;

		public IObservable<SceneFlag> OnCurrnetScene => _currentScene;

		public SceneFlag LastScene => _lastScene.Value;

		public IObservable<SceneFlag> OnLastScene => _lastScene;

		/// <summary>
		/// The load now running, if any; a load with wait set starts only after it has ended.
		/// </summary>
		private Task _runningLoad;

		public async Task Load(SceneFlag flag, bool isAddToHistory = true, ViewLayerFlagName? viewLayerFlagName = null, float? cameraSize = null, bool isBgEnable = false, bool wait = false)
		{
			// Loops because another waiting load may have replaced _runningLoad by the time this
			// await resumes; loads with wait false skip this and can overlap.
			while (wait && _runningLoad != null && !_runningLoad.IsCompleted)
			{
				await _runningLoad;
			}
			if (flag == CurrentScene)
			{
				return;
			}
			if (isAddToHistory)
			{
				if (_sceneHistories.Count > 0)
				{
					// Prevents two consecutive entries with the same flag, e.g. after
					// ClearCurrentData reset CurrentScene to None.
					isAddToHistory = _sceneHistories.Peek().BackSceneFlag != flag;
				}
				if (isAddToHistory)
				{
					_sceneHistories.Push(new SceneHistory(flag, null));
				}
			}
			SceneRoot root = GetComponentInParent<SceneRoot>();
			try
			{
				// The task is stored before awaiting so a waiting Load can find it; the second
				// callback commits the flag, stops voice playback, notifies subscribers and stamps
				// the time.
				await (_runningLoad = root.Load(flag, delegate
				{
					_lastScene.Value = _currentScene.Value;
				}, delegate
				{
					_currentScene.Value = flag;
					SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
					_loadCompleted.OnNext(flag);
					_lastLoadedTime = Time.realtimeSinceStartup;
				}, cameraSize, isBgEnable, viewLayerFlagName));
			}
			catch (Exception e)
			{
				GeLogger.Error(e);
				throw;
			}
		}

		public async Task ReLoad()
		{
			SceneRoot root = GetComponentInParent<SceneRoot>();
			if (root.CurrentScene == SceneFlag.None)
			{
				return;
			}
			// Passing through None makes the callback's assignment a real change, so
			// OnCurrnetScene subscribers hear of the same scene being reloaded.
			_lastScene.Value = SceneFlag.None;
			_currentScene.Value = SceneFlag.None;
			_lastScene.Value = _currentScene.Value;
			try
			{
				await root.ReLoad(delegate
				{
					_currentScene.Value = root.CurrentScene;
					SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
					_loadCompleted.OnNext(root.CurrentScene);
				}, null);
			}
			catch (Exception e)
			{
				GeLogger.Error(e);
				throw;
			}
		}

		public void ClearCurrentData()
		{
			_currentScene.Value = SceneFlag.None;
			_lastScene.Value = _currentScene.Value;
		}

		public async Task Load(SceneModel model, SceneFlag sceneFlag, ViewLayerFlagName flagName, bool forHistory = true)
		{
			await Load(sceneFlag, forHistory, flagName);
		}

		public async Task LoadWithHistory(SceneModel model, SceneFlag sceneFlag, ViewLayerFlagName[] layerHistories, bool forHistory = true, float? cameraSize = null, bool isBgEnable = false)
		{
			// The last layer opens the scene; afterwards the view's top layer is replaced by the
			// whole array, its last element ending on top.
			await Load(sceneFlag, forHistory, layerHistories[layerHistories.Length - 1], cameraSize, isBgEnable);
			model.View.ViewLayerHistories.Pop();
			for (int i = 0; i < layerHistories.Length; i++)
			{
				model.View.ViewLayerHistories.Push(layerHistories[i]);
			}
		}

		public async Task HistoryBack()
		{
			if (_sceneHistories.Count <= 1)
			{
				return;
			}
			// Pops the current scene, then the target; Load below pushes the target back, so [A,B]
			// becomes [] and then [A].
			_sceneHistories.Pop();
			SceneHistory currentHistory = _sceneHistories.Pop();
			_lastScene.Value = SceneFlag.None;
			if (currentHistory.BackSceneFlag == SceneFlag.Title)
			{
				return;
			}
			if (currentHistory.BackAction != null)
			{
				// The popped target is not pushed again unless the action loads it.
				await currentHistory.BackAction();
				return;
			}
			await Load(currentHistory.BackSceneFlag);
		}

		public void SetBackAction(Func<Task> action)
		{
			// Attaches to the top entry, so a later HistoryBack returning to it runs the action;
			// Peek throws on an empty stack.
			_sceneHistories.Peek().SetBackAction(action);
		}
	}
}
