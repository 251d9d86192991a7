/*
 * Plays one line of dialogue: name, text, face icon and voice. InitializeConstructor swaps the
 * protagonist placeholder for the player's name. Instance stores the command loader, and Preload,
 * OnStart and OnDead all read it, so Instance must run first. Preload resolves and caches the face
 * image and voice, OnStart shows the line and starts voice and log handling after loading, and
 * OnDead releases face-related commands and the cached face entry.
 */
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Sound;
using Gemini.ScenarioEditor;
using GeServerAgent;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生：会話文章
	/// </summary>
	[Serializable]
	[ScenarioCommand(Category = ScEditorConst.CatText, DisplayName = "Talk Setting", SimpleDescription = "会話文章の設定")]
	public class ScTalk : ScenarioCommand, IPreloadable
	{
		/// <summary>
		/// ユニットID 
		/// </summary>
		[SerializeField, Tooltip("unit ID (略:可) フルボイスの音声再生用に使われる。\nvoiceフィールドが入力されている場合はvoiceフィールドを優先して再生する。")]
		public long unitID;

		/// <summary>
		/// キャラクター画像パス(略:可)
		/// </summary>
		[SerializeField, Tooltip("CharacterImagePath(略:可)")]
		public string imageId;

		/// <summary>
		/// スロット番号 
		/// </summary>
		[SerializeField, Tooltip("対象キャラクターSlot番号(略:可)")]
		public int slot;

		/// <summary>
		/// アイコンに設定するエフェクトの名前 
		/// </summary>
		[SerializeField, Tooltip("アイコンのフィルター設定"), ListAsEnum(typeof(ScenarioFilterEffectType))]
		string iconFilterName;

		/// <summary>
		/// 音声パス(略:可)
		/// </summary>
		[SerializeField, Tooltip("VoicePath(略:可)　破棄されるべき")]
		public string voice;

		/// <summary>
		/// 名前 
		/// </summary>
		[SerializeField, Tooltip("Display Name(略:可)")]
		public string name;

		/// <summary>
		/// セリフ
		/// </summary>
		[SerializeField, Multiline, Tooltip("会話文章(略：可)")]
		public string scenario;

		/// <summary>
		/// 一度だけ通す為の変数
		/// </summary>
		bool once = false ;

		/// <summary>
		/// 顔画像キャッシュ破棄するためのリソースローダーを保持するマネージャー
		/// </summary>
		private ScenarioResourceLoader _resourceLoader;

		/// <summary>
		/// 顔画像設定
		/// </summary>
		ImageSettingBase faceImageSetting = null;

		/// <summary>
		/// 購読解除の寄り合い所
		/// </summary>
		private CompositeDisposable _disposables = new CompositeDisposable();

		public ScTalk()
		{
		}

		public ScTalk(string imageId, int inSlot, string name, string scenario, string voice = null)
		{
			this.imageId = imageId;
			this.slot = inSlot;
			this.name = name;
			this.scenario = scenario;
			this.voice = voice;
		}

		/// <summary>
		/// コマンドバイナリが生成される時に呼ばれる関数 主人公の文字列を置き換え
		/// </summary>
		public override void InitializeConstructor()
		{
			// name and scenario must be non-null here because Contains is called on them directly;
			// an empty player name falls back to a fixed placeholder.
			var nickname = ServerProvider.Model.Player.GetName();
			if (string.IsNullOrEmpty(nickname))
			{
				// フォールバック
				nickname = "■■■■■";
			}

			// 主人公文字置き換え
			if (name.Contains("[[主人公]]"))
			{
				name = name.Replace("[[主人公]]", nickname);
			}
			if (scenario.Contains("[[主人公]]"))
			{
				scenario = scenario.Replace("[[主人公]]", nickname);
			}
		}

		public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
		{
			// Returns this same object; the as cast yields null if CommandType does not fit.
			commandLoader = command;
			return this as CommandType;
		}

		public async Task Preload()
		{
			// 顔画像ファイル
			faceImageSetting = CreateFaceImageSetting();

			// The face image is loaded through the loader's cache, keyed by its asset path, so
			// OnStart can read it back with GetCacheData.
			if (faceImageSetting != null)
			{
				var path = faceImageSetting.GetAssetNamePath();
				await commandLoader.PreloadCacheData(path, false, () =>
				{
					return PreloadData(faceImageSetting);
				});
			}


			// 音声
			if (!string.IsNullOrEmpty(voice))
			{
				// 直前がノーマルURLの場合はスラッシュを抜く
				var segments = voice.Trim('/').Split('/');
				// Keeps only the first two segments after trimming slashes: "/voice/abc/" becomes
				// "voice/abc" and "a/b/c" becomes "a/b". A single-segment voice throws
				// IndexOutOfRangeException. The field is rewritten, so later reads use the short
				// form.
				voice = segments[0] + "/" + segments[1];
			}
			else if (unitID > 0 && commandLoader.FullVoice != null)
			{
				// Without an explicit voice, a positive unitID and a full-voice table give a path
				// built from the unit's sequence number plus ".mp3".
				voice = commandLoader.FullVoice.GetPathWithSequenceNumber(unitID) + ".mp3";
			}

			if (!string.IsNullOrEmpty(voice))
			{
				await VoiceManager.Instance.PreloadVoice(VoiceConfig.GetVoiceAssetUrl(voice));
			}
		}

		async Task<object> PreloadData(ImageSettingBase faceImageSetting)
		{
			// 元から読み込み済みのものがあれば読み込む　なければハイクオリティ設定で読み込む
			return await faceImageSetting.Load(false);
		}

		/// <summary>
		/// 顔画像ファイルクラス
		/// </summary>
		/// <returns></returns>
		private ImageSettingBase CreateFaceImageSetting()
		{
			if (string.IsNullOrEmpty(imageId))
			{
				return null;
			}

			long unitId = -1L;
			var resNo = -1;
			// An id whose first 10 characters parse as a long is a unit face, and its last two
			// characters give the number: "1001000101_03" gives unit 1001000101 and number 3. A
			// failed TryParse writes 0, so "1001000101_xy" still yields number 0 and a unit face.
			// "ab12345678cd" sets unitId to 0 but leaves resNo at -1, so it falls to the extra
			// image.
			if (imageId.Length >= 10 && long.TryParse(imageId.Substring(0, 10), out unitId))
			{
				int.TryParse(imageId.Substring(imageId.Length - 2), out resNo);
			}

			if (unitId >= 0 && resNo >= 0)
			{
				// ユニット固定絵
				return UnitAdvFaceImageSetting.CreateInstance(unitId, resNo);
			}

			// エクストラ絵
			return ExtraAdvFaceImageSetting.CreateInstance(imageId);
		}

		/// <summary>
		/// コマンド開始時に呼ばれる関数
		/// </summary>
		/// <param name="model"></param>
		public override async void OnStart(ScenarioMainModel model)
		{
			// 再生中にスキップで問題が発生しないのでここでStopする。
			model.ScenarioMainMessageWindowPanel.EndScenario();

			// OnStart goes further only once per instance; a repeat call still ends the running
			// text above, then returns.
			if (_resourceLoader != null)
			{
				return;
			}
			_resourceLoader = new ScenarioResourceLoader(model.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels);
			//　会話数オーバー防止
			model.AddScenarioCnt();



			// The voice is not played yet; onVoice waits until loading ends and then receives
			// OnPlayScenarioText as its callback.
			Action<Action<bool>> onVoice = null;
			if (!string.IsNullOrEmpty(voice))
			{
				VoiceManager.Instance.StopVoice();
				model.ScenarioMainMessageWindowPanel.OnPlayScenarioText(true);
				onVoice = callBack => model.ScenarioMainEmotePlayer.OnPlayVoice($"{slot}", voice, callBack, true);
			}
			else
			{
				model.ScenarioMainMessageWindowPanel.OnPlayScenarioText(false);
			}

			/* 本文表示 */
			await _resourceLoader.Load(async () =>
			{
				// キャラ絵表示
				Sprite sprite = null;
				// The sprite cached by Preload is used first; only a miss triggers a direct
				// Load(true).
				if (faceImageSetting != null)
				{
					var cacheData = commandLoader.GetCacheData(faceImageSetting.GetAssetNamePath(), false);
					if (cacheData != null && cacheData.Data != null && cacheData.Data.SpriteData != null)
					{
						sprite = cacheData.Data.SpriteData;
					}
					if (sprite == null)
					{
						sprite = await faceImageSetting.Load(true);
					}
				}

				if (sprite != null && sprite.name == "empty")
				{
					// キャラが配置されていなければ画像削除
					sprite = null;
				}

				// If a character already on stage has a file name containing imageId, the line
				// shows without an icon and without the icon filter.
				var characterImage = model.CharacterSlotManager?.GetAllCharacters()?.Where(c => c.FileName.Contains(imageId)).FirstOrDefault();
				if (characterImage == null)
				{
					model.ScenarioMainMessageWindowPanel.SetScenarioText(sprite, name, scenario);
					model.ScenarioMainMessageWindowPanel.UpdateScenarioIconFilter(this.iconFilterName);
				}
				else
				{
					model.ScenarioMainMessageWindowPanel.SetScenarioText(null, name, scenario);
				}
			}, () =>
			{
				// Log entries are added only while the log button panel is active; with a voice,
				// the entry also gets a replay action.
				bool logActive = model.ScenarioMainButtonPanel.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Log).gameObject.activeSelf;

				if (onVoice == null)
				{
					// ボイスが無い場合は即表示
					model.ScenarioMainMessageWindowPanel.OnPlayScenarioText(false);

					if (logActive)
					{
						model.ScenarioMainLogPanel.AddLogIcon(name, scenario);
					}
				}
				else if (logActive)
				{
					model.ScenarioMainLogPanel.AddLogIcon(name, scenario, false, () =>
					{
						model.ScenarioMainLogPanel.PlayVoice(voice);
					});
				}

				// BGMをoffにして、voiceのみの音量にする
				if (model.ScenarioBgvManager.IsMatchUnitId(voice))
				{
					//再生開始音声がキャラクターボイスだった場合、スキップ再生などの処理を行わなければ会話送りで解除できないため
					var singleDisposable = Observable.ReturnUnit()
						.Subscribe(async _ =>
						{
							// Waits for the unit's audio source to start playing, then fades from
							// the background voice to it with 0.5. One frame after that fade ends,
							// it fades back. Any exception in this chain is swallowed.
							try
							{
								var targetSource = model.ScenarioAudioSourceManager.FindAudioSource($"{unitID}");
								if (targetSource != null && targetSource.gameObject != null)
								{
									await new WaitWhile(() => !targetSource.isPlaying);
								}

								model.ScenarioBgvManager.StopAudioSourceSwitcher();
								model.ScenarioBgvManager.SwitchAudioVolume(targetSource, 0.5f, ScenarioBgvManager.SwitchSource.BgvToTarget, () =>
								{
									model.ScenarioBgvManager.StopAudioSourceSwitcher();

									var ds = Observable.DelayFrame(Observable.ReturnUnit(), 1).Subscribe(__ =>
									  {
										  model.ScenarioBgvManager.SwitchAudioVolume(targetSource, 0.5f, ScenarioBgvManager.SwitchSource.TargetToBgv, () => { });
									  });
									_disposables.Add(ds);
								});
							}
							catch
							{
							}
						});
					_disposables.Add(singleDisposable);
				}

				// ボイス再生
				onVoice?.Invoke(model.ScenarioMainMessageWindowPanel.OnPlayScenarioText);

				//テキストが表示終了済み＆ボイスが再生中ならスキップ許可する
				skippable = true;
				ToNextState();
			});
		}

		private void SetTryCatch(Action tryAct, Action catchAct)
		{
			try
			{
				tryAct?.Invoke();
			}
			catch (Exception e)
			{
				catchAct?.Invoke();
			}
		}

		public override void OnExecute(ScenarioMainModel model, float delta)
		{
		}

		public override void OnFinish(ScenarioMainModel model)
		{
			
		}


		public override void OnDead(ScenarioMainModel model)
		{
			//専用の破棄処理
			if (commandLoader.DisposeList != null)
			{
				// Disposes every ScFace and ScEmStand command in the loader's dispose list, not
				// only those used by this line.
				foreach (var faceCommands in commandLoader.DisposeList.Where(d => d is ScFace || d is ScEmStand))
				{
					faceCommands.Dispose();
				}
			}

			if (faceImageSetting != null)
			{
				// Calls SudCount on the face image's cache entry, if one exists, using the same
				// path Preload cached it under.
				commandLoader.GetCacheData(faceImageSetting.GetAssetNamePath(), false)?.SudCount();
			}
		}
	}
}
