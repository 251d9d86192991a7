/*
 * Deploys a gacha ticket list once under a serialized root and refills it from ticket entities.
 * DeployGachaTicketList must finish before Refresh, which uses the list and page model it stores.
 * OnUndeploy drops both references, so the next deploy builds a fresh list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using Gemini.Resource.Cache;
using Gemini.UI;
using UnityEngine;

namespace Gemini.Gacha
{
    public class GachaTicketViewPanel:DeployableComponentBase
    {
      
        [SerializeField] private RectTransform gachaTicketListRoot;
       
        
        private GachaTicketList _gachaTicketList;
        private GachaPageModel _pageModel;
        
        public async Task DeployGachaTicketList(SceneModel model,Transform parentResultDialog,GachaPageModel pageModel)
        {
            _pageModel = pageModel;

                // Later calls still replace the page model but keep the existing list, so only the
                // first call deploys one.
                if (_gachaTicketList!=null)
                {
                    return;
                }
                _gachaTicketList = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaTicketList(
                    this,
                    new ListLayoutOption { Width = (int)gachaTicketListRoot.rect.width },
                    gachaTicketListRoot);
                
            
        }

        public async Task Refresh(List<CurrentTicketGachaEntity> ticketGachaList)
        {
            // Clearing first leaves exactly the passed entries, and awaiting each AddIcon adds
            // icons one at a time in list order.
            _gachaTicketList.Clear();
            foreach (var ticketGacha in ticketGachaList)
            {
                await _gachaTicketList.AddIcon(ticketGacha,_pageModel);
            }
            
        }
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
            _gachaTicketList = null;
            _pageModel = null;
        }
    }
}
