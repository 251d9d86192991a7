/*
 * Shows the contents of a box-type gacha as a grid of icons inside a dialog frame. On deploy the
 * panel builds a list from the shared list prefab cache and sets the close button to fade out the
 * parent dialog. SetBoxLineUp then fills that list with one icon per content detail and writes the
 * remaining/total count and the title. OnEnable scrolls the list to its top and undeploy drops the
 * list, so deploy must run before the panel is enabled or filled.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// ガチャボックス／ガチャミニBOXラインナップ参照用ダイアログ
    /// ここでは一つのダイアログでガチャボックス／ガチャミニBOXのラインナップを参照する
    /// </summary>
    public class GachaBoxLineupDialogPanel : DialogPanelBase<GachaBoxLineupDialog, GachaBoxLineupDialog.ShowParameterType>
    {
        /// <summary>
        /// ダイアログを閉じる時のアニメーションを有効にする
        /// </summary>
        public override bool UseDialogFrame => true;

        [SerializeField]
        private Text remainingCount;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private CommonIconList commonIconListPrefab;

        [SerializeField]
        private BoxGachaLineUpIcon boxGachaLineUpIconPrefab;

        private CommonIconList list;

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The grid is a fixed area 710 wide and 375 high, anchored at the centre. It is
            // shifted left by its own width and up by 76, and none of these values depends on
            // screen size.
            var param = new ListLayoutOption()
            {
                Width = 710,
                MarginTop = -76,
                MarginLeft = -710,
                Height = 375,
                UseCenterAnchor = true,
                SpacingScrollbarForSide = 8,
                BodyType = BodyType.GridLayoutGroup,
            };

            // The list is built from the cached shared prefab rather than from the serialized
            // commonIconListPrefab field, and this panel is passed as its parent.
            list = await SingletonMonoBehaviour<ListPrefabCache>.Instance.CommonIconListPrefab.Deploy(SingletonMonoBehaviour<ListPrefabCache>.Instance.CommonIconListPrefab, this, param);

            // 閉じるボタンのイベント登録
            closeButton.OnClick(_ => _parentDialog.FadeOut());
        }

        /// <summary>
        /// リストの表示位置調整
        /// </summary>
        private void OnEnable()
        {
            list.ScrollbarTopSystem();
        }

        protected override void OnPanelUndeploy()
        {
            list = null;
        }

        /// <summary>
        /// リスト生成
        /// </summary>
        /// <param name="gachaBoxContentEntity"></param>
        public void SetBoxLineUp(CurrentGachaBoxEntity.CurrentGachaBoxContentEntity gachaBoxContentEntity)
        {
            // Each detail gets a newly instantiated icon, refreshed with that detail and added
            // with the detail ID's string as its key.
            foreach(var detail in gachaBoxContentEntity.Details)
            {
                var icon = Instantiate(boxGachaLineUpIconPrefab);
                icon.Refresh(detail);
                list.AddIconToNotScaling(icon, detail.GahcaBoxContentDetailId.ToString());
            }
            // The count reads current over total, so 12 items left out of 50 shows as "12/50".
            remainingCount.text = gachaBoxContentEntity.CurrentTotalContainedQuantity.ToString() + "/" + gachaBoxContentEntity.TotalContainedQuantity.ToString();
            Title = gachaBoxContentEntity.Name.ToString();
            // Sets the content's world Y position to 0 and keeps X and Z, so the list starts from
            // the same vertical place after it is filled.
            list.ListBody.ActiveViewContent.position = new Vector3(list.ListBody.ActiveViewContent.position.x, 0, list.ListBody.ActiveViewContent.position.z);
        }
    }
}
