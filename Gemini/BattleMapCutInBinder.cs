/*
 * Drives the battle map's on-screen presentation: quest start and clear animations, a battle-start
 * cutin with the leader's stand image, a scrolling log, and sliding cut-in messages with a Spine
 * character. Bind pushes Load onto the map preloader. Load stores the scene model and subscribes
 * to the map's state and view streams, adding each subscription to Disposables. Each cut-in
 * message is queued on a SequentialStream as start, play and end stages. Unbind tears down the
 * dialog, stream, action player and skeleton before the base cleanup.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Spine.Unity;
using GeServerAgent;
using GeServerAgent.Model.Service;
using Gemini.Config;

namespace Gemini
{
	/// <summary>
	/// The binder passes itself as the deployer when it deploys the next-action dialog.
	/// </summary>
	public class BattleMapCutInBinder : DefaultBinder, IDeployerComponent
	{
		#region property
		
		[SerializeField]
		private GameObject questStartAnimation;

		[SerializeField]
		private GameObject questClearAnimation;
		
		[SerializeField]
		private GameObject battleCutin;

		[SerializeField]
		private Image battleCutinCharacter;

		[SerializeField]
		private Text battleCutinText;

		[SerializeField]
		private BattleMapLogPanel logPanelPrefab;

		[SerializeField]
		private LogQueueLayout logQueue;

		[SerializeField]
		private CanvasGroup cutInMessage;

		[SerializeField]
		private Text cutInMessageText;

		[SerializeField]
		private SkeletonAnimation skeletonAnimation;
		
		/// <summary>
		/// Prefab for the next-action dialog; the field below holds the deployed instance, which is
		/// hidden on goal and undeployed in Unbind.
		/// </summary>
		[SerializeField]
		private DungeonNextActionDialog dungeonNextActionDialog;
		
		private DungeonNextActionDialog _dungeonNextActionDialog;

		/// <summary>
		/// Action player for the current cut-in message; it is stopped and replaced when the next
		/// message starts, and stays null when a message's action has no data.
		/// </summary>
		private CommonActionPlayer player;

		private SequentialStream cutInStream = new SequentialStream();

		public System.Collections.Generic.List<IDeployableComponent> DeployedComponents { get; set; }

		public Transform GetTransform() => transform;
		
		public SceneModel SceneModel { get; set; }
		
		#endregion

		#region override binder

		public override void Bind(SceneModel model)
		{
			var mapPreloader = model.FindModel<BattleMapPreloader>();
			
			// The subscriptions are made only when the preloader invokes this callback, not during
			// Bind.
			mapPreloader.PushPreloader(async () =>
				await Load(model));
		}

		public Task Load(SceneModel model)
		{
			SceneModel = model;
			
			// On Start the start animation shows for three seconds. When a scenario ends in Goal,
			// any open next-action dialog is hidden and the clear animation shows for three
			// seconds.
			var map = model.FindModel<BattleMapModel>();
			
			/* ミッション開始演出 */
			map.OnState.Where(s => s == BattleMapState.Start)
				.Do(_ => questStartAnimation.SetActive(true))
				.Delay(TimeSpan.FromSeconds(3))
				.Subscribe(_ => questStartAnimation.SetActive(false))
				.AddTo(Disposables);
			
			/* クエスト終了演出 */
			map.OnEndScenario.Where(_ => map.State == BattleMapState.Goal)
				.Do(_ =>
				{
					if (_dungeonNextActionDialog != null)
					{
						_dungeonNextActionDialog.Hide();
					}
				})
				.Do(_ => questClearAnimation.gameObject.SetActive(true))
				.Do(_ =>
				{
					// The true argument includes inactive children, so every particle object under
					// the clear animation follows the particle option.
					foreach (var particleSystem in questClearAnimation.GetComponentsInChildren<ParticleSystem>(true))
					{
						if (OptionService.Instance.OptionData.IsEnabledParticleSystem)
						{
							particleSystem.gameObject.SetActive(true);
						}
						else
						{
							particleSystem.gameObject.SetActive(false);
						}
					}
				})
				.Delay(TimeSpan.FromSeconds(3))
				.Subscribe(async _ =>
				{
					questClearAnimation.SetActive(false);
				})
				.AddTo(Disposables);
			
			// On Confirm the clear animation shows for three seconds. The state is then reset to
			// Initialize before the game either continues automatically or asks the player.
			map.OnState.Where(s => s == BattleMapState.Confirm)
				.Do(_ => questClearAnimation.gameObject.SetActive(true))
				.Delay(TimeSpan.FromSeconds(3))
				.Subscribe(async _ =>
				{
					map.State = BattleMapState.Initialize;
					
					questClearAnimation.SetActive(false);

					// In full auto the stage is cleared and the next stage in the same section is
					// started. The scene reloads only when that start returns non-null, and any
					// exception goes to the ExceptionHandler.
					if (map.IsFullAuto)
					{
						try
						{
							await ServerProvider.Model.CommonQuest.ClearStage();

							var nextStage = ServerProvider.Model.Dungeon.GetSameSectionNextStage();

							if (await ServerProvider.Model.Dungeon.StartDungeonStage(nextStage) != null)
							{
								await SceneModel.Loader.ReLoad();
							}
						}
						catch (Exception e)
						{
							SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
						}
					}
					else
					{
						// Deploys the dialog under this binder and shows it with default
						// arguments.
						_dungeonNextActionDialog = await DialogComponentBase<DungeonNextActionDialog.DialogArgs>.DeployAsDialog<DungeonNextActionDialog>(dungeonNextActionDialog, this, null, null);
						var args = new DungeonNextActionDialog.DialogArgs();
						_dungeonNextActionDialog.Show(args);
					}
				})
				.AddTo(Disposables);

			/* ログメッセージ */
			map.View.OnAddLogMessage.Subscribe(msg =>
			{
				// Each log message pushes a new panel built from the prefab into the queue layout.
				var newLog = logQueue.MakePush(logPanelPrefab.gameObject);
				var panel = newLog.GetComponent<BattleMapLogPanel>();
				panel.SetMessage(msg.icon, msg.message);
			}).AddTo(Disposables);
			
			/* カットインメッセージ */
			map.View.OnAddCutInMessage.Subscribe(msg =>
				{
					cutInMessage.gameObject.SetActive(true);
					// The message rect starts at x = -500, slides to 0 over 0.25 s, stays for 1.5
					// s, then slides back to -500 over another 0.25 s.
					var delta = new Vector2(-500, 0f);
					var messageRect = cutInMessage.transform as RectTransform;
					var fadeTime = 0.25f;
					var stayTime = 1.5f;
					cutInMessage.alpha = 1f;
					
					// These observables are cold. The coroutines start only when the stream
					// subscribes to them, after the stages ahead of them finish.
					var fadein = 
						Observable.FromCoroutine(_ => messageRect.MoveTo(
							Vector2.zero, 
							x => CurveUtil.SinEaseInOut(x), 
							fadeTime, 
							TimeNode.Map));
					
					var charaFadein =
						Observable.FromCoroutine(_ =>
							skeletonAnimation.skeleton.TintTo(
								Color.white, 
								fadeTime, 
								TimeNode.Map), 
							false);
					
					var fadeout =
						Observable.FromCoroutine(_ => messageRect.MoveTo(
							delta, 
							x => CurveUtil.SinEaseInOut(x), 
							fadeTime, 
							TimeNode.Map));
					
					var charaFadeout =
						Observable.FromCoroutine(_ =>
							skeletonAnimation.skeleton.TintTo(
								new Color(0f, 0f, 0f, 0f), 
								fadeTime, 
								TimeNode.Map), 
							false);

					// When the unit group has no SpineAnimation, the Where drops the value, so the
					// setup and both fade-ins are skipped.
					var playStart = 
						Observable.ReturnUnit()
							.Where(_ => msg.unitGroup.SpineAnimation != null)
							.Do(_ =>
							{
								cutInMessage.gameObject.SetActive(true);
								messageRect.anchoredPosition = delta;
								cutInMessageText.text =
									msg.unitGroup.UnitGroupName + "が、\n" + msg.message;
								skeletonAnimation.skeletonDataAsset =
									msg.unitGroup.SpineAnimation.GetComponent<SkeletonAnimation>()
										.SkeletonDataAsset;
								skeletonAnimation.Initialize(true);
								// The skeleton starts as fully transparent black, and the fade-in
								// tints it to white.
								skeletonAnimation.skeleton.SetColor(new Color(0f, 0f, 0f, 0f));
								
								// Stops the previous message's action before a new player can
								// replace it.
								if (player != null)
								{
									player.Stop();
									player = null;
								}
								
								if (msg.action.Data != null)
								{
									player =
										new CommonActionPlayer(model, msg.action.Data,
											skeletonAnimation.transform,
											skeletonAnimation.transform.position, TimeNode.Map);
									player.PlayerParent = skeletonAnimation.transform;
									player.PlayerGroup = SceneWorld.Group
										.MiddleCanvasEffect;
									player.PlayerLayer =
										LayerMask.NameToLayer("UI");
									player.Offset = new Vector3(2.3f, 5.3f);
									
								}

								skeletonAnimation.state.SetAnimation(0,
									BattleMapUnitAnimationType.Wait.GetName(),
									true);
							}).SelectMany(_ => Observable.WhenAll(fadein, charaFadein));

					// The lambda reads the player field only when this stage starts, so it sees
					// the player that playStart created. The stage lasts as long as the longer of
					// that action and the 1.5 s wait.
					var play = Observable.WhenAll(
						Observable.FromCoroutine(_ => PlayPlayer(player), false), 
						Observable.FromCoroutine(_ => TimeNode.Map.Wait(stayTime)));

					var playEnd = Observable.WhenAll(fadeout, charaFadeout)
						.Do(_ =>
						{
							cutInMessage.gameObject.SetActive(false);
							skeletonAnimation.ClearState();
							skeletonAnimation.skeletonDataAsset = null;
						});

					// When stages from an earlier message are still waiting, the stream is stopped
					// and an end stage is queued first. This slides out the current message before
					// the new one starts.
					if (cutInStream.WaitingCount >= 1)
					{
						cutInStream.Stop();
						cutInStream.Run(playEnd);
					}
					
					cutInStream.Run(playStart);
					cutInStream.Run(play);
					cutInStream.Run(playEnd);

				})
				.AddTo(Disposables);
			
			/* 戦闘開始演出*/
			battleCutinCharacter.gameObject.SetActive(false);
			
			// The leader's stand image is shown only when it loads. Its pivot comes from the
			// unit's resource view setting, and the cutin text is set either way.
			map.OnState.Where(s => s == BattleMapState.BattleStart)
				.Subscribe(async _ =>
				{
					var unit = map.CurrentEventUnitGroup.Leader;
                    var settings = UnitStandImageSetting.CreateInstance((long)unit.UnitId, unit.VariationNumber);
                    var standImageSprite = await settings.Load(true);
                    
                    if (standImageSprite != null)
                    {
	
                        var resourceViewSettingEntity = 
	                        ServerProvider.Model.Resource.GetUnitResourceViewSetting((long)unit.UnitId, unit.VariationNumber);
                        battleCutinCharacter.sprite = standImageSprite;
                        battleCutinCharacter.rectTransform.pivot = resourceViewSettingEntity.GetImagePivot(standImageSprite, false);
                        battleCutinCharacter.rectTransform.anchoredPosition = Vector2.zero;
                        battleCutinCharacter.SetNativeSize();
                        battleCutinCharacter.gameObject.SetActive(true);
                    }
					
                    battleCutinText.text = map.CurrentEventUnitGroup.UnitGroupName + " 戦闘開始！";
					battleCutin.gameObject.SetActive(true);
				})
				.AddTo(Disposables);
			
			// Entering Run hides the battle cutin.
			map.OnState.Where(s => s == BattleMapState.Run)
				.Do(_ => battleCutin.gameObject.SetActive(false))
				.Subscribe()
				.AddTo(Disposables);
			
			return Task.CompletedTask;
		}

		public override void Unbind()
		{
			if (_dungeonNextActionDialog != null)
			{
				_dungeonNextActionDialog.Undeploy(false);
				_dungeonNextActionDialog = null;
			}
			// The stream is nulled here, so it must not receive messages after Unbind.
			if (cutInStream != null)
			{
				cutInStream.Stop();
				cutInStream = null;
			}
			if (player != null)
			{
				player.Stop();
				player = null;
			}
			// The skeleton component is cleared and destroyed only when it still has an animation
			// state.
			if (skeletonAnimation.state != null)
			{
				skeletonAnimation.ClearState();
				skeletonAnimation.skeletonDataAsset = null;
				
				Destroy(skeletonAnimation);
				skeletonAnimation = null;
			}
			
			base.Unbind();

		}
		
		#endregion
		
		/* カットイン演出 */
		private IEnumerator PlayPlayer(CommonActionPlayer player)
		{
			// With no player this yields nothing, so the play stage lasts only for the stay time.
			if (player != null)
			{
				yield return player.Play();
			}
		}
	}
}
