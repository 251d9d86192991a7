/*
 * Lays out the body of the participant dialog. On deploy it sets the frame title, makes the close
 * button fade out the parent dialog, and deploys a scrolling icon grid with fixed width and
 * margins and an empty-list message; AddIcon then replaces the grid's contents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class RaidJoinMemberDialogPanel : DialogPanelBase<RaidJoinMemberDialog, RaidJoinMemberDialog.DialogArgs>
    {
        public override bool UseDialogFrame => true;
        [SerializeField]
        
        private Button closeButton;
        private QuestIconGridList _iconList;
        private string title = "参加者";

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = title;
            closeButton.OnClick(button => { _parentDialog.FadeOut(); });
            ListLayoutOption option = new ListLayoutOption
            {
                Width = 527,
                MarginTop = 60,
                MarginBottom = 105,
                MarginLeft = 46,
                SpacingScrollbarForSide = 15,
            };
            _iconList = await ListPrefabCache.Instance.DeployQuestIconGridList(this, option);
            _iconList.SetEmptyText("このレイドボスの\n討伐参加者はいません");
        }

        protected override void OnPanelUndeploy()
        {
        }

        /// <summary>
        /// Clears the grid before adding, so each call shows only the given icons, and an empty
        /// list leaves the grid empty.
        /// </summary>
        public void AddIcon(List<QuestIconBase> iconList)
        {
            _iconList.Clear();
            foreach (var _icon in iconList)
            {
                _iconList.AddIcon(_icon);
            }
        }
    }
}
