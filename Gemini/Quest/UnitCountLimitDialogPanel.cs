/*
 * Shows the current unit count against the unit limit and offers ways out. Enhance and sell open
 * the party edit scene on a chosen tab, expansion opens the shop on its expansion tab, and cancel
 * hides the parent dialog. Binding and counting both happen once per deploy, so the count text is
 * not refreshed while the panel stays open.
 */
using static GeServerAgent.ServerProvider;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Party;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class UnitCountLimitDialogPanel : DialogPanelBase<UnitCountLimitDialog, UnitCountLimitDialog.DialogArgs>
    {
        [SerializeField]
        private Text unitCount = default;
        [SerializeField]
        private Button enhanceButton = default;
        [SerializeField]
        private Button sellButton = default;
        [SerializeField]
        private Button expansionButton = default;
        [SerializeField]
        private Button cancelButton = default;

        public override bool UseDialogFrame => true;

        private void Bind(SceneModel model)
        {
            // The page models are looked up once per bind and captured by the handlers. Each
            // handler writes the initial tab to its model before starting the scene load.
            var party = model.FindModel<PartyPageModel>();
            var shop = model.FindModel<ShopPageModel>();

            enhanceButton.OnCancel(async _ =>
            {
                party.InitializeTabType = PartyTabType.Enhance;
                await SceneModel.Loader.Load(SceneModel, SceneFlag.PartyEdit, ViewLayerFlagName.PartyEnchant1);
            });
            sellButton.OnClick(async _ =>
            {
                party.InitializeTabType = PartyTabType.Sell;
                await SceneModel.Loader.Load(SceneModel, SceneFlag.PartyEdit, ViewLayerFlagName.PartySaleMain);
            }, 0.5f);

            expansionButton.OnClick(async _ =>
            {
                shop.InitialShopTabType = ShopTabType.Expansion;
                await SceneModel.Loader.Load(SceneFlag.Shop);
            }, 0.5f);

            cancelButton.OnCancel(_ =>
            {
                _parentDialog.Hide();
            });
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind(deployer.SceneModel);

            var limitUnitCount = LimitInfo.UnitCountLimit;
            // Counts every unit the server model returns. With 48 units and a limit of 50, the
            // text reads "48 / 50".
            var nowUnitCount = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits().Count();
            unitCount.text = string.Format("{0} / {1}",nowUnitCount,limitUnitCount);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
