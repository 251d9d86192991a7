/*
 * Builds a quest icon panel from a prefab and fills it with icons. The five-argument Deploy first
 * deploys a copy through the base Deploy. It then adds a header from the deployer's header prefab
 * when a header layout is given, attaches a grid list from ListPrefabCache and activates the copy.
 * Icons are loaded either all at once or one per frame by a coroutine, and are read back by
 * casting each stored icon. Destroying the panel invokes OnDestroyListPanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Quest;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class QuestIconListPanel : DeployableComponentBase
    {
        private int DefaultFontSize => 25;

        /// <summary>
        /// Casts through object so any ListHeaderBase can be requested. If _header is not a T, the
        /// InvalidCastException is caught and null is returned. A null header also comes back as
        /// null.
        /// </summary>
        public T GetHeader<T>() where T : ListHeaderBase
        {
            try
            {
                return (T)(object)_header;
            }
            catch
            {
                return null;
            }
        }

        [SerializeField]
        private Text DungeonEmptyText;
        protected ListHeaderBase _header = null;
        public Text PanelDungeonEmptyText => DungeonEmptyText;
        public override bool UseFrameWindow => true;
        public Action OnDestroyListPanel { get; set; }

        public QuestIconGridList _iconList { get; set; }
        public QuestIconGridList IconList => _iconList;

        public async Task<QuestIconListPanel> Deploy(QuestIconListPanel original, QuestListLayerBase deployer, LayoutOption layoutOption, ListLayoutOption listLayoutOption, LayoutOption headerLayoutOption)
        {
            // The header and list below are attached to the deployed copy (panel), not to this
            // instance.
            QuestIconListPanel panel = await Deploy(original, deployer, layoutOption);

            // A null header layout means the panel has no header, so GetHeader later returns null.
            if (headerLayoutOption != null)
            {
                panel._header = await deployer.HeaderPrefab.Deploy<ListHeaderBase>(deployer.HeaderPrefab, panel, headerLayoutOption);
            }

            // Every icon method below dereferences _iconList, so they work only on a panel
            // returned by this Deploy.
            panel._iconList = await ListPrefabCache.Instance.DeployQuestIconGridList(panel, listLayoutOption);
            panel.gameObject.SetActive(true);

            return panel;
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On wide screens the panel is scaled down and shifted right by 240 units.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(240f, 0f, 0f);
            }

            return Task.CompletedTask;
        }

        public override void OnUndeploy() { }

        public void AddIcon(List<QuestIconBase> iconList)
        {
            // Clearing first makes each call replace the previous icons instead of appending to
            // them.
            _iconList.Clear();
            foreach (var icon in iconList)
            {
                _iconList.AddIcon(icon);
            }
        }

        /// <summary>
        /// A coroutine that adds one icon per frame. With afterActive false, each icon is hidden
        /// and the empty text is shown. For 3 icons it yields 3 times and calls endAction on the
        /// step after the last yield. For an empty list, endAction runs at once and the empty-text
        /// state is left unchanged.
        /// </summary>
        public IEnumerator SetDivisionAddIcons(List<QuestIconBase> iconList, Action endAction = null, bool afterActive = true)
        {
            _iconList.Clear();
            foreach (var icon in iconList)
            {
                _iconList.AddIcon(icon);

                icon.gameObject.SetActive(afterActive);
                _iconList.ActivateEmptyText(!afterActive);
                yield return null;
            }

            endAction?.Invoke();
        }

        public void UnselectAll()
        {
            _iconList.UnselectAll();
        }

        public virtual List<T> GetAllIcon<T>() where T : IconBase
        {
            var allIcons = new List<T>();

            // Unlike GetHeader, the cast below is not caught, so a stored icon that is not a T
            // throws.
            foreach (var icon in _iconList.ListBody.IconMap.Select((kv) => kv.Value))
            {
                var questIcon = (T)icon;
                allIcons.Add(questIcon);
            }

            return allIcons;
        }

        private void OnDestroy()
        {
            OnDestroyListPanel?.Invoke();
        }
    }
}
