/*
 * Fills the rarity probability panel. On deploy it creates a scrolling lineup list sized to the
 * scroll area and wires the close button. LoadLineupData fetches the lineup for a payment id,
 * hands a copy to the list and writes four percentage texts. The texts take entries 0 to 3 in
 * order for UR, SSR, SR and R, so the order of the loaded entries decides which rarity each
 * probability appears under.
 */
using Gemini;
using Gemini.Gacha;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using static GeServerAgent.ServerProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class GachaLineupDialogPanel : DialogPanelBase<GachaLineupDialog, GachaLineupDialog.ShowParameterType>
    {
        [SerializeField]
        private Text urProbabilityText;
        [SerializeField]
        private Text ssrProbabilityText;
        [SerializeField]
        private Text srProbabilityText;
        [SerializeField]
        private Text rProbabilityText;
        [SerializeField]
        private RectTransform lineupScrollAreaRoot;
        [SerializeField]
        private Button closeButton;

        private GachaLineupList _gachaLineupList;

        /// <summary>
        /// Two decimals, so a Probability of 0.0125 is shown as 1.25% after the multiply by 100.
        /// </summary>
        static readonly string probabilityFormat = "{0:0.00}%";

        public override bool UseDialogFrame => true;
        public Action OnClickClose { get; set; }

        public async Task LoadLineupData(long PaymentId)
        {
            List<GachaLineupEntity> CurrentGachaLineupEntityList = await Model.Gacha.LoadCurrentGachaLineup(PaymentId);

            // The list gets a copy taken before the padding below, so the zero-probability fillers
            // only affect the four texts and never appear as rows.
            _gachaLineupList?.LoadLineupList(CurrentGachaLineupEntityList.ToList());

            // Pads to four entries with Probability 0, so a lineup of two entries shows 0.00% for
            // SR and R.
            while( CurrentGachaLineupEntityList.Count < 4 )
            {
                GachaLineupEntity GachaLineupEntity = new GachaLineupEntity() { Probability = 0.00f };

                CurrentGachaLineupEntityList.Add(GachaLineupEntity);
            }

            // 表示確率反映処理
            Action<Text, int> action = (text, index) =>
            {
                GachaLineupEntity GachaLineupEntity = null;
                if (index <= CurrentGachaLineupEntityList.Count - 1)
                {
                    GachaLineupEntity = CurrentGachaLineupEntityList[index];
                }

                if (GachaLineupEntity == null)
                {
                    text.text = $"--";
                }
                else
                {
                    text.text = string.Format(probabilityFormat, GachaLineupEntity.Probability * 100.0f);
                }
            };

            action(this.urProbabilityText, 0);
            action(this.ssrProbabilityText, 1);
            action(this.srProbabilityText, 2);
            action(this.rProbabilityText, 3);
        }

        /// <summary>
        /// バインド
        /// </summary>
        private void Bind()
        {
            closeButton.OnClick(_ =>
            {
                OnClickClose?.Invoke();
            });
        }

        /// <summary>
        /// 開く
        /// </summary>
        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = "レアリティ別出現確率";

            // The list is created and the close button bound only on the first deploy; undeploy
            // clears the list, so the next deploy rebuilds it and binds again.
            if (this._gachaLineupList == null)
            {
                var list = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaLineupList(
                    this,
                    new ListLayoutOption()
                    {
                        Width = (int)this.lineupScrollAreaRoot.rect.width
                    },
                    this.lineupScrollAreaRoot );
                this._gachaLineupList = list;

                this.Bind();
            }
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            // Dropping OnClickClose keeps a callback from an earlier show from being invoked after
            // the panel is gone.
            this._gachaLineupList = null;
            this.OnClickClose = null;
        }
    }
}
