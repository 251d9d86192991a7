/*
 * Displays one unit episode as a button and decides what a click on it does. Show sets the title,
 * picks the normal or R18 frame, button sprite and title colour from HasR18, and registers a click
 * handler only for released episodes. ShowButtonGuard then overlays the lock state. A click marks
 * the panel as selected and calls OnClick. For prohibited episodes it asks for confirmation before
 * opening the external R18 page. Otherwise, once ScenarioService accepts the view, it clears the
 * NEW mark and plays the scenario: it passes the resource id to the tutorial if one is active, or
 * else deploys a scenario dialog that restores the saved audio when playback ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.ApiTask.Scenario;
using static GeServerAgent.ServerProvider.Model;
using Gemini.Office;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.Scenario;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// エピソードパネル
    /// </summary>
    public class EpisodePanel : MonoBehaviour, IDeployerComponent
    {
        /// <summary>
        /// Receives the required affection as a percentage, which ShowButtonGuard computes by
        /// dividing the raw value by 100.
        /// </summary>
        private static readonly string UnlockFormat = "親愛度 {0}% で解放!";
        /// <summary>
        /// Body text of the confirmation dialog that Show displays before opening the external R18
        /// page.
        /// </summary>
        public static readonly string GoToR18Message = "R指定コンテンツです。" + Environment.NewLine + "「R指定版へ行く」を選択した場合には、" + Environment.NewLine + "R18版のWEBページを起動します。";

        /// <summary>
        /// ボタンプロパティ
        /// </summary>
        [SerializeField]
        public Button episodeButton = null;
        // ボタンプロパティ
        public Button EpisodeButton { get { return episodeButton; } }

        /// <summary>
        /// エピソードタイトル
        /// </summary>
        [SerializeField]
        private Text episodeTitle = null;

        [SerializeField] private Color episodeTitleColor;
        [SerializeField] private Color episodeTitleColorR18;

        /// <summary>
        /// エピソード未解放オーバーレイ
        /// </summary>
        [SerializeField]
        private GameObject guard = null;

        [SerializeField]
        private Text guardDescription = null;

        [SerializeField]
        private GameObject R18Lock = null;

        [SerializeField]
        private GameObject lockIcon = null;

        /// <summary>
        /// エピソードNEWアイコン
        /// </summary>
        [SerializeField]
        private Image newIcon = null;

        /// <summary>
        /// エピソード選択フレーム
        /// </summary>
        [SerializeField]
        private Image selectedImage = null;

        [SerializeField]
        private Image frameImage;

        [SerializeField]
        private Sprite frameSprite;

        [SerializeField]
        private Sprite frameSpriteR18;
        
        [SerializeField]
        private Image episodeButtonImage;

        [SerializeField]
        private Sprite episodeButtonSprite;

        [SerializeField]
        private Sprite episodeButtonSpriteR18;
        /// <summary>
        /// Called on every click of a released episode, before the scenario or R18 handling starts.
        /// </summary>
        public System.Action OnClick { get; set; }

        public List<IDeployableComponent> DeployedComponents { get; set; }
        public SceneModel SceneModel { get; set; }

        /// <summary>
        /// The guard is shown when the episode is unreleased or prohibited. For an unreleased
        /// episode, the message shows the percentage; for example, need_friendship 5050 shows 50,
        /// because of integer division. A released but prohibited episode hides the message and
        /// shows the R18 lock. A released, unprohibited episode clears the message and leaves the
        /// R18 lock untouched.
        /// </summary>
        public static void ShowButtonGuard(GameObject filter_obj, Text message, GameObject r18_lock, int need_friendship, bool isReleased, bool no18 = false)
        {
            const string R18UnlockWord = "R指定版コンテンツです";
            var is_not_unlocked_rule = !isReleased | no18;
            filter_obj.SetActive(is_not_unlocked_rule);
            if (isReleased & no18)
            {
                // Once released, a prohibited episode's guard stays visible but stops catching
                // raycasts, so clicks reach the button underneath and trigger the R18
                // confirmation.
                foreach (var graphic in filter_obj.GetComponentsInChildren<Graphic>())
                {
                    graphic.raycastTarget = false;
                }
            }

            if (!isReleased)
            {
                message.text = string.Format(EpisodePanel.UnlockFormat, need_friendship / 100);
                r18_lock.SetActive(false);
                message.gameObject.SetActive(true);
            }
            else
            {
                if (no18)
                {
                    message.text = R18UnlockWord;
                    r18_lock.SetActive(true);
                    message.gameObject.SetActive(false);
                }
                else
                {
                    message.text = "";
                }
            }
        }

        /// <summary>
        /// newアイコンの表示処理
        /// </summary>
        /// <param name="isShow">表示/非表示</param>
        public void ShowNewIcon(bool isShow)
        {
            newIcon.gameObject.SetActive(isShow);
        }

        /// <summary>
        /// 表示処理
        /// </summary>
        /// <param name="model">シーンモデル</param>
        /// <param name="scenario">エピソード情報</param>
        public void Show(SceneModel model, UnitScenarioEntity scenario)
        {
            // The model is stored for later use and captured by the click handler below.
            SceneModel = model;
            episodeTitle.text = scenario.Title;

           
            RefreshSprite(scenario.HasR18);
            
            if (scenario.IsReleased)
            {
                // Unreleased episodes get no handler here, so clicking them does nothing beyond
                // what the guard overlay shows.
                episodeButton.OnClick(async _ =>
                {
                    // The selection frame is turned on here; UnSelect clears it again.
                    selectedImage.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite("areamap_select_areamapselect_areamapselect");
                    selectedImage.type = Image.Type.Sliced;
                    selectedImage.gameObject.SetActive(true);
                    
                    OnClick?.Invoke();
                    if (scenario.IsProhibited)
                    {
                        model.View.ShowConfirmDialog("確認", GoToR18Message, () => {

                            openR18Version();

                        }, null, GoToR18ButtnTxt, null, true);
                    }
                    else if (await ScenarioService.Instance.ViewUnitScenario(scenario.Id))
                    {
                        ShowNewIcon(false);
                        var resourceId = scenario.ResourceId;
                        if (TutorialInfo.Instance.IsTutorialActive())
                        {
                            // During the tutorial, the scenario is not played here; its resource
                            // id is handed to the office page's tutorial binder.
                            TutorialInfo.Instance.Param.IsEpisodeScenario = true;
                            model.FindModel<OfficePageModel>().Tutorial.EpisodeBinder.SendScenarioResourceId?.Invoke(resourceId);
                        }
                        else
                        {
                            // Current audio is saved before the dialog opens, and the
                            // OnScenarioEnd callback restores it and plays the BGM again.
                            SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.SaveAudioClip();
                            ScenarioMainDialog scenarioDialog = await SingletonMonoBehaviour<ScenarioDialogPrefabCache>.Instance
                                .DeployScenarioMainDialog(this);
                            scenarioDialog.Show(new ScenarioMainDialog.ShowParameterType(true)
                            {
                                ScenarioResourceId = scenario.ResourceId,
                                IsBackSceneFlag = true,
                                OnScenarioEnd = () =>
                                {
                                    SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.RestoreAudioClipAndPlayBgm();
                                    scenarioDialog.Hide();
                                }
                            });

                        }
                    }
                }, interval: 0.5f);
            }

            // Runs after the handler is registered, for both released and unreleased episodes, so
            // the overlay always reflects the current state.
            ShowButtonGuard(guard, guardDescription, R18Lock,scenario.Friendship, scenario.IsReleased, scenario.IsProhibited);

            if (scenario.IsReleased)
            {
                // The NEW mark is updated only for released episodes; for locked ones it keeps its
                // previous visibility.
                ShowNewIcon(scenario.IsNew);
            }
        }

        private void RefreshSprite(bool r18)
        {
            // Each R18 flag selects a matching pair of frame sprite, button sprite and title
            // colour from the inspector.
            frameImage.sprite = r18 ? frameSpriteR18 : frameSprite;
            episodeButtonImage.sprite = r18 ? episodeButtonSpriteR18 : episodeButtonSprite;
            episodeTitle.color = r18? episodeTitleColorR18 : episodeTitleColor;
        }
        
        [DllImport ("__Internal")]
        private static extern void OpenNewPage(string url);
        
        public const string GoToR18ButtnTxt = "R指定版へ行く";
        /// <summary>
        /// Confirm action of the R18 dialog. It opens a fixed external web page through
        /// Application.OpenURL.
        /// </summary>
        public static void openR18Version()
        {
             //Unity標準のブラウザ表示コンポーネント
            Application.OpenURL("http://www.publisher-portal.example/netgame_s/adult");

        }
        

        /// <summary>
        /// バインディング
        /// </summary>
        /// <param name="model"></param>
        private void Bind(SceneModel model)
        {
            episodeButton.OnClick(_ =>
            {
                OnClick?.Invoke();
            }, interval: 0.5f);
        }

        public void UnSelect()
        {
            // Reverses the click handler's selection: it hides the frame image and clears its
            // sprite.
            selectedImage.gameObject.SetActive(false);
            selectedImage.sprite = null;
        }

        /// <summary>
        /// トランスフォームを取得
        /// </summary>
        /// <returns>トランスフォーム情報</returns>
        public Transform GetTransform()
        {
            // Satisfies IDeployerComponent; Show deploys the scenario dialog with this panel as
            // its deployer.
            return this.transform;
        }
    }
}
