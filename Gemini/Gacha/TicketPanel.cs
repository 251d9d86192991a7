/*
 * Ticket gacha panel that lists the tickets the player holds. Deploying creates the heading
 * ornament and the ticket list once each. A refresh, or an event on the page model's
 * OnRefreshGachaTicketList stream, fills the list with ticket gachas whose quantity is above zero.
 * The event path first reloads the current gacha from the server, then updates the home model's
 * notice flag and the banner list.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini.Gacha
{
    public class TicketPanel : MainPanelBase
    {
        [SerializeField]
        private RectTransform listArea = null;

        private LineOrnament _lineOrnament = null;
        private GachaTicketList _gachaTicketList = null;

        protected override GachaTabType GachaTabType => GachaTabType.TICKET_GACHA;

        protected override async Task OnDeployPanel()
        {
            if (_lineOrnament == null)
            {
                // Created only when missing, so a repeated deploy keeps the existing ornament.
                _lineOrnament = await CommonComponentPrefabCache.Instance.DeployLineOrnament(
                    "チケット一覧",
                    this,
                    new LayoutOption { MarginLeft = 40, MarginTop = 20 });
            }

            if (_gachaTicketList == null)
            {
                // Created only when missing, with its width taken from listArea's current rect.
                _gachaTicketList = await GachaPagePrefabCache.Instance.DeployGachaTicketList(
                    this,
                    new ListLayoutOption { Width = (int)listArea.rect.width - 11 },
                    listArea);
            }
        }

        /// <summary>
        /// Only the list reference is dropped, so the ornament is kept and the next deploy builds a
        /// new list. Until then, SetTicketGachas returns early.
        /// </summary>
        protected override void OnUndeployPanel()
        {
            this._gachaTicketList = null;
        }

        /// <summary>
        /// Returns without clearing the list when there is no current gacha, no ticket gacha, or no
        /// deployed list, so existing icons remain.
        /// </summary>
        private async Task SetTicketGachas()
        {
            if (null == PageModel.CurrentGacha)
            {
                return;
            }

            List<CurrentTicketGachaEntity> ticketGachas = PageModel.CurrentGacha.GetTicketGachaList();
            if (null == ticketGachas || ticketGachas.Count < 1)
            {
                return;
            }

            if (null == _gachaTicketList)
            {
                return;
            }

            // The null check inside the loop guards against the list being cleared while an
            // awaited add is running.
            _gachaTicketList.Clear();
            foreach (CurrentTicketGachaEntity ticketGacha in ticketGachas)
            {
                if (null == _gachaTicketList)
                {
                    break;
                }
                // Tickets with a quantity of zero or less get no icon.
                if (0 < ticketGacha.PossessionQuantity)
                {
                    await _gachaTicketList.AddIcon(ticketGacha, PageModel);
                }
            }
        }

        /// <summary>
        /// Subscribes for this component's lifetime through AddTo(this). CurrentGacha is reloaded
        /// before SetTicketGachas because that method reads it. Any exception in the handler goes
        /// to ExceptionHandler instead of escaping the async lambda.
        /// </summary>
        protected override void OnInitialize()
        {
            PageModel.OnRefreshGachaTicketList.Subscribe(async _ =>
            {
                try
                {
                    PageModel.CurrentGacha = await GeServerAgent.ServerProvider.Model.Gacha.LoadCurrentGacha();
                    await SetTicketGachas();
                    var homeModel = SceneModel.FindModel<HomeModel>();
                    if(homeModel != null)
                    {
                        // If the list is null, the lifted comparison is false, so the notice is
                        // cleared. A ticket sum of 3 sets it to true.
                        homeModel.GachaNotice = _gachaTicketList?.GetGatchaTicketSum() > 0;
                    }
                    PageModel.RefreshGachaBannerList();
                }
                catch(Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            }).AddTo(this);
        }

        protected override async Task OnRefresh()
        {
            await SetTicketGachas();
        }

        /// <summary>
        /// Ticket draws are not started from this panel's draw buttons.
        /// </summary>
        public override Task OnClickGachaDrawButton(GachaButtonType buttonType)
        {
            return Task.CompletedTask;
        }
    }
}
