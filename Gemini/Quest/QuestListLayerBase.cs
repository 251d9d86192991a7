/*
 * Base for quest list page layers. It ties the layer to the Quest scene flag and exposes a
 * serialized list header prefab. Its binding, enter and leave hooks do nothing at this level.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;

namespace Gemini.Quest
{
    public abstract class QuestListLayerBase : PageViewLayerBase<QuestModel>
    {
        [SerializeField]
        private ListHeaderBase _headerPrefab;
        protected QuestIconListPanel listPanel = null;

        public override SceneFlag MySceneFlag => SceneFlag.Quest;

        /// <summary>
        /// リストヘッダーのプレハブ
        /// </summary>
        public ListHeaderBase HeaderPrefab => _headerPrefab;

        protected override void ViewLayerBind(SceneModel model)
        {
        }

        /// <summary>
        /// Both page hooks return an already completed task, so entering or leaving a quest page
        /// does no asynchronous work here.
        /// </summary>
        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }
    }
}
