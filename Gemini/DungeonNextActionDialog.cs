/*
 * A page dialog tied to BattleMapModel. It takes no arguments, and its show and hide hooks are
 * empty. On deploy it creates its panel once, 360 high with a bottom margin of 5, and it turns the
 * dimmer off on every deploy.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource;
using Gemini.Resource.Sound;
using UniRx;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public class DungeonNextActionDialog : PageDialogComponentBase<BattleMapModel, DungeonNextActionDialog.DialogArgs>
    {
        [SerializeField]
        private DungeonNextActionDialogPanel dialogPanelPrefab;

        private DungeonNextActionDialogPanel _dialogPanel;
        static DungeonNextActionDialog _dialogInstance;
        public class DialogArgs { }

        internal MonoBehaviour Parent => (MonoBehaviour)Deployer;

        public override bool Animation => true;

        protected override void OnDialogShow(DialogArgs param)
        {
        }

        protected override void OnDialogHide()
        {

        }

        protected override async Task OnDialogDeploy()
        {
            if (_dialogPanel == null)
            {
                LayoutOption layout = new LayoutOption();
                layout.Height = 360;
                layout.MarginBottom = 5;
                _dialogPanel = await dialogPanelPrefab.Deploy<DungeonNextActionDialogPanel>(dialogPanelPrefab, this, layout);
            }
            // This line is outside the null check, so the dimmer is disabled on every deploy, not
            // only the first.
            Dimmer.Enabled = false;
        }

        protected override async void OnDialogUndeploy()
        {
            _dialogInstance = null;
        }
    }
}
