/*
 * Dialog that shows a medal's name, level and description. On deploy it creates a
 * UnitDetailSkillMedalInfoList sized to listBodyRoot's width. AddSkillMedalDescriptionText fills
 * the header texts and appends the description to that list. Bind routes both the close button and
 * the optional dimmer to OnClickClose. Undeploying drops the list reference, so the next deploy
 * builds a new list.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;

namespace Gemini.UnitDetail
{
    public class UnitDetailSkillMedalInfoDialogPanel : DeployableComponentBase
    {

        [SerializeField]
        private Text skillMedalNameText;
        [SerializeField]
        private Text skillMedalLevelText;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private RectTransform listBodyRoot;
        [SerializeField]
        private Button dimmerButton;

        [SerializeField]
        GameObject backGround;

        // メダル説明格納リスト
        UnitDetailSkillMedalInfoList _skillMedalIconList;

        public Action OnClickClose { get; set; }

        const string BurstMedalLevelLabel = "Lv.";
        const string BurstMedalMaxLabel = "/5";

        /// <summary>
        /// バーストメダルのレベル表記を返す
        /// </summary>
        /// <param name="medalLevel"></param>
        /// <returns></returns>
        public static string CombineBurstMedalLevel(int medalLevel)
        {
            // For level 3 this gives "Lv.3/5"; the "/5" is fixed text whatever the level.
            return string.Format("{0}{1}{2}", BurstMedalLevelLabel, medalLevel, BurstMedalMaxLabel);
        }

        /// <summary>
        /// メダル情報
        /// </summary>
        /// <param name="medalEntity"></param>
        public void AddSkillMedalDescriptionText(MedalEntity medalEntity)
        {
            this.skillMedalNameText.text = medalEntity.Name;
            this.skillMedalLevelText.text = CombineBurstMedalLevel(medalEntity.Level);
            // The level label is visible only for burst medals, though its text is set for every
            // medal.
            this.skillMedalLevelText.gameObject.SetActive(medalEntity.IsBurstMedal);
            // The description is added only once the list exists, so a call before deployment
            // finishes shows the name and level but no description.
            this._skillMedalIconList?.AddTextPanel(medalEntity.Description);
        }

        /// <summary>
        /// ボタンバインド
        /// </summary>
        public void Bind()
        {
            closeButton.OnClick(_ => {
                OnClickClose?.Invoke();
            });
            dimmerButton?.OnClick(_ => { OnClickClose?.Invoke(); });
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            await DeployIconList();
        }

        public override void OnUndeploy()
        {
            _skillMedalIconList = null;
        }

        public async Task DeployIconList()
        {
            // The guard makes repeat calls reuse the existing list. The width is the root's
            // current rect width truncated to an int, so 640.7 becomes 640.
            if (_skillMedalIconList == null)
            {
                _skillMedalIconList = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployUnitDetailSkillMedalInfoList(
                    this, new ListLayoutOption { Width = (int)listBodyRoot.rect.width }, listBodyRoot);
            }
        }
    }
}
