/*
 * Runs one shooter stage from setup to result. SetStageInfo reads stage settings, Init starts the
 * sub-managers, and GameStart waits for isInited and any before-stage scenario, then starts play.
 * Update then checks each frame for a win or a loss. A win leads to GameWin and SetNext, which
 * plays the after-stage scenario and then reloads for the next stage or shows group results; a
 * loss returns to the title. SetPause and CancelPause record pause spans that the timing methods
 * subtract, and FinishScenario clears the scenario flags that GameStart and SetNext wait on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GeServerAgent.Model.Entity.ViewModel.Shooting;
using GeServerAgent.Model.Service;
using Gemini.UI;
using System;
using System.Linq;

namespace Gemini
{
	public class ShootingManager : MonoBehaviour
	{
		public long stageId = 1;
		public long nextStageId;
		public int stageGroupId;
		public bool isHard;

		public bool isInited;
		public bool isStart;
		public bool isEnd;
		public bool isClear;
		public bool isNeedNextStage = true;
		public bool isNeedBeforeScenario;
		public bool isNeedAfterScenario;
		public string beforeScenarioId = "Event/20181017/ep01";
		public string afterScenarioId = "Event/20181017/ep01";
		[SerializeField] public bool isPause;

		[SerializeField] public ShootingPlayerManager playerManager;
		[SerializeField] public ShootingMonsterManager monsterManager;
		[SerializeField] public ShootingScoreManager scoreManager;
		[SerializeField] public ShootingDirectingManager directingManager;
		[SerializeField] public ShootingInputManager inputManager;
		[SerializeField] public ShootingDataAccesser dataAccesser;
		[SerializeField] public ShootingResult stgResult;
		[SerializeField] public ShootingConfig config;

		[SerializeField] public ShootingDeployer _deployer;
		[SerializeField] public ShootingViewLayer _viewLayer;

		private const int managersNumber = 5;		// referenceはmanagerだけど、Directingは例外的に初期化処理なしだから5
		private const int ExceptionInitManagersNumber = 1;
		private int initedCount = 0;

		public DateTime startTime = DateTime.Now;
		private DateTime pauseStartTime = DateTime.Now;
		private DateTime pauseEndTime = DateTime.Now;
		private TimeSpan pauseTime;
		private TimeSpan totalPauseTime;
		public int frameRate = 30;

		private SceneModel _sceneModel;

		public bool isCheckOk;
		[SerializeField] public GameObject dispGuard;
		[SerializeField] public CanvasGroup shootingCanvasGroup;

		[SerializeField] public GameObject bulletCanvas;
		public string backGroundPath = null;	// シューティング背景
		bool isLoadedAfterScenario;		// ステージ終了後シナリオを読み込んでいるかどうか

		string stageBgmPath;

		[SerializeField] public Text debugTimer;
		public long totalFrame;

		public bool hideStageFlag = false;	// ステージデータが見つからなかったので、背景画像を選択しておくよ

		void Start()
		{
			StartCoroutine(GameStart());
		}

		public IEnumerator Init()
		{
			// A second call after success returns at once; the dispGuard raised here is lowered
			// only by GameStart after its start delay.
			if(isInited) yield break;
			dispGuard.gameObject.SetActive(true);
			initedCount = 0;

			// Must run before directingManager.Init, because it sets stageBgmPath, which is passed
			// there.
			SetStageInfo();

			Input.multiTouchEnabled = true;

			// referenceのマネージャー初期化
			_deployer.SetSceneModel(_sceneModel);
			// The four managers start in parallel and each completion callback bumps initedCount;
			// the wait ends when the count equals managersNumber minus
			// ExceptionInitManagersNumber, 5 - 1 = 4, so adding a manager here means changing
			// those constants or the != test never matches.
			StartCoroutine(playerManager.Init(() => { initedCount++; }));
			StartCoroutine(monsterManager.Init(() => { initedCount++; }));
			StartCoroutine(scoreManager.Init(() => { initedCount++; }));
			StartCoroutine(inputManager.Init(() => { initedCount++; }));

			while(initedCount != managersNumber - ExceptionInitManagersNumber) yield return null;

			// 引数で初期化しないといけないので別枠　
			yield return StartCoroutine(directingManager.Init(() => { initedCount++; }, stageBgmPath));
			// GetTotalFrameToSecond divides totalFrame by this value.
			frameRate = Application.targetFrameRate;

			debugTimer.gameObject.SetActive(false);
			isInited = true;
		}

		public void SetViewLayer(ShootingViewLayer inputViewLayer)
		{
			_viewLayer = inputViewLayer;
		}

		public void SetStageInfo()
		{
			ShootingStageEntity stgEnt = null;
			ShootingMapData mapData = null;
			stageId = GeServerAgent.Model.Service.ShootingService.Instance.GetSelectStageId();
			stgEnt = GeServerAgent.Model.Service.ShootingService.Instance.GetShootingStage(stageId);
			// The local map data is read in both branches: difficulty and BGM always come from it,
			// the rest from the server entity when one exists.
			mapData = dataAccesser.GetMapInfo(stageId);

			if(stgEnt == null) // ステージデータ取れない時(多分だめだけど)はサーバ情報見ずに実施よ
			{
				nextStageId = mapData.nextStageId;
				beforeScenarioId = mapData.StageBeforeScenarioId;
				afterScenarioId = mapData.StageAfterScenarioId;
				stageGroupId = mapData.stageGroupId;
				isHard = mapData.isHardStage;
				// Picks one of two fixed background files by difficulty, since no server path is
				// available.
				backGroundPath = (isHard == true) ? "stgbg_003.png" : "stgbg_001.png";

				hideStageFlag = true;
			}
			else
			{
				nextStageId = stgEnt.nextStageId;
				beforeScenarioId = stgEnt.beforeSenarioPath;
				afterScenarioId = stgEnt.afterSenarioPath;
				stageGroupId = stgEnt.stageGroupId;
				isHard = mapData.isHardStage;
				backGroundPath = stgEnt.backgroundPath;

				hideStageFlag = false;
			}

			stageBgmPath = mapData.stageBgmPath;

			// For example, a nextStageId of 0 makes this the last stage, so a win writes the group
			// score, and an empty scenario id skips that scenario.
			isNeedNextStage     = (nextStageId > 0);
			isNeedBeforeScenario    = (beforeScenarioId.Length > 0);
			isNeedAfterScenario     = (afterScenarioId.Length > 0);
        }

		public void SetModel(SceneModel model)
		{
			_sceneModel = model;
        }

		// 演出（しゅーてぃんぐすたーと
		public IEnumerator GameStart()
		{
			while(!isInited) yield return null;
			// 背景 ステージ前シナリオ
			if(isNeedBeforeScenario) {
				// The deployer plays the scenario; FinishScenario(true) clears
				// isNeedBeforeScenario, and only that ends the wait below.
				StartCoroutine(PlayScenario(beforeScenarioId, true));
			}
			// シナリオ読み込みの待ち時間
			while(isNeedBeforeScenario) {
				yield return null;
			}

			yield return new WaitForSeconds(config.delayStartDirection);
			dispGuard.gameObject.SetActive(false);

			// The clock and frame count restart here, after the scenario and delay, so neither
			// counts toward play time.
			startTime = DateTime.Now;
			totalFrame = 0;

			// isStart becomes true only inside this callback, and Update does nothing until then.
			yield return StartCoroutine(directingManager.StartScene(() => {
				isStart = true;
				playerManager.SetAnim("attack_dash", true);
				playerManager.SetTriggerImage();
			}));

			yield return null;
		}

		// 演出（まだだ！まだ終わらんよ！
		public IEnumerator GameWin()
		{
			// The perfect bonus is added before the writes and before stgResult.Init reads
			// GetPerfectScore.
			scoreManager.AddPerfectScore();
			StartCoroutine(scoreManager.WriteClearScore(stageId));
			// The group score is written only when there is no next stage.
			if(!isNeedNextStage)
			{
				StartCoroutine(scoreManager.WriteGroupScore(stageGroupId));
			}

			directingManager.PlayVoiceWin();
			StartCoroutine(stgResult.LoadIcon(playerManager.charaList[playerManager.nowControllCharaIndex].unitId, playerManager.charaList[playerManager.nowControllCharaIndex].isLimitBreak));

			List<long> records = new List<long>();
			List<ShootingStageScoreEntity> scoreList = new List<ShootingStageScoreEntity>();
			yield return this.GetStageScoreList((r) => {
				scoreList = r;
			}, () =>
			{
				// Keeps the top three records and pads them with 0, e.g. a list of one score [500]
				// gives 500, 0, 0.
				for (int i = 0; i < 3; i++)
				{
					if (i < scoreList.Count)
					{
						records.Add(scoreList[i].score);
					}
					else
					{
						records.Add(0L);
					}
				}

				stgResult.Init(scoreManager.scoreKillPoint, scoreManager.GetPerfectScore(), scoreManager.scoreItemPoint, false, stageId, isHard);
				stgResult.SetRecords(records[0], records[1], records[2]);

				StartCoroutine(stgResult.DispResult());
			});

			yield return null;
		}

		// 演出（ゲームオーばー
		public IEnumerator GameEnd()
		{
			// A cleared stage skips the lose handling.
			if(isClear) yield break;
			StartCoroutine(scoreManager.WriteLoseScore(stageId, stageGroupId));
			directingManager.PlayVoiceLose();

			_viewLayer.RemoveOption();
			Input.multiTouchEnabled = false;

			// Without a scene model, it loads MainScene directly.
			if(_sceneModel!=null)
			{
				yield return _sceneModel.Loader.Load(SceneFlag.ShootingTitle);
			} else {
				UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
			}
			yield return null;
		}

		// ゲームスタートから判定開始までの経過時間。
		public TimeSpan GetPlayingTime()
		{
			// Excludes paused time, e.g. 90 s since start with 15 s paused gives 75 s.
			return DateTime.Now - this.startTime - totalPauseTime;
		}

		// ゲームスタートから判定開始までの経過時間。
		public TimeSpan GetTotalPlayingTime()
		{
			// Includes paused time.
			return DateTime.Now - this.startTime;
		}

		// ゲームスタートから勝負がつくまでにかかった総フレーム数。
		public long GetTotalFrame()
		{
			return totalFrame;
		}

		// ゲームスタートから勝負がつくまでにかかった総秒数。
		public long GetTotalFrameToSecond()
		{
			// Integer division, e.g. 95 frames at 30 gives 3.
			return totalFrame / (long)frameRate;
		}

		public void SetPause()
		{
			isPause = true;
			// Read later by CancelPause and by MethodInterval's overlap check.
			pauseStartTime = DateTime.Now;
			directingManager.SetScrollMode(false);
			monsterManager.SetPause();
		}

		public void CancelPause()
		{
			isPause = false;
			pauseEndTime = DateTime.Now;
			// pauseTime holds only the latest pause span, while totalPauseTime adds every span.
			pauseTime = pauseEndTime - pauseStartTime;
			totalPauseTime += pauseTime;
			directingManager.SetScrollMode(true);
			monsterManager.UnLockPause();
			totalFrame--;	// 1frame無駄に見積もってしまっているので、pause解除時に一つ減らす 精一杯の誠意です
		}

		/// <summary>
		/// Runs startAction, waits intervalTime seconds, then waits out any pause still active. If
		/// it had to wait on a pause, it adds the overlap of the latest pause span with the window
		/// as another recursive wait before endAction. Its local startTime hides the field of the
		/// same name.
		/// </summary>
		public IEnumerator MethodInterval( Action startAction, Action endAction, float intervalTime)
		{
			if(startAction != null) startAction();
			DateTime startTime = DateTime.Now;
			// intervalTime is in seconds, as WaitForSeconds reads it; the overlap values are in
			// milliseconds.
			DateTime endTime = DateTime.Now.AddSeconds(intervalTime);

			bool inPauseTime = false;

			// WaitForSeconds does not look at isPause, so a pause during this wait is handled only
			// by the overlap step below.
			yield return new WaitForSeconds(intervalTime);
			while(isPause)
			{
				inPauseTime = true;
				yield return null;
			}

			if(inPauseTime)
			{
				double diffTime = 0;
				// startTime -> pauseStartTime -> pauseEndTime -> endTime
				if(startTime <= pauseStartTime || pauseStartTime < endTime)
				{
					if(pauseStartTime <= startTime && pauseEndTime <= endTime)
					{
						diffTime += pauseTime.TotalMilliseconds - (startTime - pauseStartTime).TotalMilliseconds;
					}
					else if(pauseStartTime <= startTime && endTime <= pauseEndTime)
					{
						diffTime += intervalTime * 1000.0;
					}
					else if(startTime <= pauseStartTime && endTime <= pauseEndTime)
					{
						diffTime += (endTime - pauseStartTime).TotalMilliseconds;
					}
					else if(startTime <= pauseStartTime && pauseEndTime <= endTime)
					{
						// For example, a pause from 2 s to 5 s inside a 10 s window adds 3000 ms,
						// so the recursive call waits another 3 s.
						diffTime += (pauseEndTime - pauseStartTime).TotalMilliseconds;
					}
					// The recursive call passes null actions so they run only once, and it can
					// extend again if a pause falls in the extra wait.
					yield return StartCoroutine(this.MethodInterval(null, null, (float)(diffTime / 1000.0)));
				}
			}

			if(endAction != null) endAction();
		}

		/// <summary>
		/// Waits intervalTime seconds plus an allowance for pauses, then calls notice with true.
		/// </summary>
		private IEnumerator ShootingPauseTime (float intervalTime, Action<bool> notice = null)
		{
			DateTime startTime = DateTime.Now;
			var pauseTime = 0f;														// ポーズ合計時間
			var pauseAddTime = 1f / 60f;											// ポーズ時間の増加分(増加時のみ)
			// 待機
			while( (DateTime.Now - startTime).TotalSeconds < intervalTime + pauseTime )	// 開始時間 - 現在時刻 - ポーズ合計時間を足した数が待ち時間を足した数を超えるまで待機
			{
				if(isPause)
				{
					// Each paused frame adds a fixed 1/60 s whatever the real frame time, e.g. at
					// 30 fps one paused second extends the wait by about 0.5 s.
					pauseTime += pauseAddTime;
				}

				yield return null;
			}
			notice?.Invoke(true);
			yield return null;
		}

		// ゲームタイムとしての経過時間　判定開始時点で0に経過時間を正とする　。
		public TimeSpan GetProgressTime(DateTime _startTime)
		{
			// Like GetPlayingTime, but measured from the given start.
			return DateTime.Now - _startTime - totalPauseTime;
		}

		public STGResult CheckGameProgress()
		{
			//プレイヤーが全滅したかどうか
			if(!playerManager.GetAllCharaAlive()) return STGResult.failer;
			//モンスターが全滅したかどうか
			if(!monsterManager.GetAllMonsterAlive()) return STGResult.succes;

			return STGResult.playing;
		}

		// 更新
		void Update()
		{
			// オプション画面
			if(isPause || !isStart || isEnd) return;

			// Counts only frames after start, before the end and outside pause.
			totalFrame++;

			if(debugTimer != null)
			{
				debugTimer.gameObject.SetActive(false);
			}

			// The result checks below wait until isCheckOk is true.
			if(!isCheckOk) return;

			// リザルトで次へ
			if(isClear && !stgResult.isLoading)
			{
				if(Input.GetKey(KeyCode.Space))
				{
					stgResult.OnClickDone();
				}
			}

			switch(CheckGameProgress())
			{
				case STGResult.succes:
					isEnd = true;
					isClear = true;
					playerManager.StopSideMove();
					playerManager.StopVerticalMove();
					// Scaling to zero hides every bullet without destroying any.
					bulletCanvas.gameObject.transform.localScale = new Vector3(0, 0, 0);
					// isEnd is set first, so the next Update returns early and the win directing
					// starts only once.
					StartCoroutine(directingManager.SetWin(() => StartCoroutine(GameWin())));
					break;

				case STGResult.failer:
					isEnd = true;
					StartCoroutine(directingManager.SetFailer(() => StartCoroutine(GameEnd())));
					break;

				default:
					isEnd = false;
					break;
			}
		}

		/// <summary>
		/// The first call with an after-stage scenario only starts that scenario and marks it
		/// loaded. When it ends, FinishScenario calls back here, and this time control goes to the
		/// next stage or to group results.
		/// </summary>
		public IEnumerator SetNext()
		{
			if(isNeedAfterScenario && !isLoadedAfterScenario)
			{
				isLoadedAfterScenario = true;
				StartCoroutine(PlayScenario(afterScenarioId, false));
			}
			else
			{
				if(isNeedNextStage)
				{
					_viewLayer.RemoveOption();
					// The selected stage id is set before ReLoad, so SetStageInfo in the reloaded
					// scene reads the next stage.
					GeServerAgent.Model.Service.ShootingService.Instance.SetSelectStageId(nextStageId);
					yield return _sceneModel.Loader.ReLoad();
				}
				else
				{
					List<ShootingStageGroupScoreEntity> scoreList = new List<ShootingStageGroupScoreEntity>();
					yield return this.GetStageGroupScoreList((r)=> {
						scoreList = r;
					}, () =>
					{
						List<long> records = new List<long>();

						for (int i = 0; i < 3; i++)
						{
							if (i < scoreList.Count)
							{
								records.Add(scoreList[i].score);
							}
							else
							{
								records.Add(0L);
							}
						}

						List<long> scores = GeServerAgent.Model.Service.ShootingService.Instance.GetCacheScores();

						// The three cached scores fill the same three score slots that GameWin
						// fills with kill, perfect and item points.
						stgResult.Init(scores[0], scores[1], scores[2], true, stageId, isHard);
						stgResult.SetRecords(records[0], records[1], records[2]);

						StartCoroutine(stgResult.DispResult());
					});
				}
			}
		}

		/// <summary>
		/// After the service list arrives, it passes the list to records, then calls the optional
		/// callback.
		/// </summary>
		async Task GetStageScoreList(Action<List<ShootingStageScoreEntity>> records, Action callback = null)
        {
            var getRecords = await ShootingService.Instance.GetStageScoreList(stageId);
            records(getRecords.ToList());
            callback?.Invoke();
        }

		async Task GetStageGroupScoreList(Action<List<ShootingStageGroupScoreEntity>> records, Action callback = null)
        {
            var getRecords = await ShootingService.Instance.GetStageGroupScoreList(stageGroupId);
            records(getRecords.ToList());
            callback?.Invoke();
        }

		/// <summary>
		/// Leaves the stage for the shooting title.
		/// </summary>
		public IEnumerator SetSTGFinish()
		{
			_viewLayer.RemoveOption();
			yield return _sceneModel.Loader.Load(SceneFlag.ShootingTitle);
		}

		public IEnumerator PlayScenario(string scenarioResourceId, bool beforeScenario)
		{
			// A null id returns before the canvas is hidden. Otherwise the canvas stays hidden
			// until FinishScenario sets alpha back to 1.
			if(scenarioResourceId == null) yield break;
			// 透明化
			shootingCanvasGroup.alpha = 0;
			// 再生
			_deployer.PlayScenarioAsync(scenarioResourceId, beforeScenario);	// beforeScenarioがtrueの時、ステージ開始前シナリオを読み込みます
			yield break;
		}

		/// <summary>
		/// Pauses before opening the options view; CancelPause undoes the pause.
		/// </summary>
		public IEnumerator SetOption()
		{
			SetPause();
			_viewLayer.OpenOption();

			yield return null;
		}

		/// <summary>
		/// Called when a scenario ends. A before-stage scenario only releases GameStart's wait,
		/// while an after-stage one clears its flag and resumes SetNext, whose
		/// isLoadedAfterScenario guard keeps it from replaying.
		/// </summary>
		public void FinishScenario(bool beforeScenario)
		{
			shootingCanvasGroup.alpha = 1;

			if(beforeScenario)
			{
				isNeedBeforeScenario = false;
			}
			else
			{
				isNeedAfterScenario = false;
				StartCoroutine(SetNext());
			}
		}
	}
}
