/*
 * Grid list that holds quest-related icons under string keys, plus at most one cooking-select top
 * icon made from the cached prefab. Selection is returned as numeric ids, and SetScrollbar moves
 * and resizes the list's scrollbar.
 */
using System.Linq;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini
{
    public class QuestIconGridList : ListBase
    {
        public override string DefaultEmptyText => string.Empty;
        private const string cookingSelectTopKey = "cookingSelectTopKey";
        
        private CookingSelectTopIcon _cookingSelectTopIcon;
        
        /// <summary>
        /// The icon is created once and reused; later calls return the same instance without adding
        /// it under its fixed key again.
        /// </summary>
        public CookingSelectTopIcon AddCookingSelectTopIcon()
        {
            if (null != _cookingSelectTopIcon)
            {
                return _cookingSelectTopIcon;
            }

            _cookingSelectTopIcon = Instantiate(SingletonMonoBehaviour<ListPrefabCache>.Instance.CookingSelectTopIconPrefab, transform);
            _cookingSelectTopIcon.Initialize();
            
            _listBody.Add(cookingSelectTopKey,_cookingSelectTopIcon);
            return _cookingSelectTopIcon;
        }
        
        public void AddIcon(QuestIconBase icon)
        {
            _listBody.Add(icon.GetIconKey(), icon);
        }

        public void AddIcon(string key, IconBase icon)
        {
            _listBody.Add(key, icon);
        }

        public IconBase FindIcon(string name)
        {
            var icon = _listBody.Find(name);
            if (null != icon)
            {
                return icon;
            }
            return null;
        }

        /// <summary>
        /// 選択しているステージのIdを数値型で返します
        /// </summary>
        public System.Collections.Generic.List<long> GetSelectedKeys()
        {
            // Each selected key must be a numeric string such as "42"; long.Parse throws
            // FormatException for keys like the cooking key or a "{QuestType}_{StageId}" stage
            // key.
            return _listBody.SelectedIconKeys.Select((key) =>
            {
                return long.Parse(key);
            }).ToList();
        }

        public void SetScrollbar(Vector2 position)
        {
            // Moves the scrollbar's lower-left offset to position, then forces its width to 10
            // while keeping its current height.
            _listBody.Scrollbar.gameObject.GetComponent<RectTransform>().offsetMin = position;
            _listBody.Scrollbar.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(10, 
                _listBody.Scrollbar.gameObject.GetComponent<RectTransform>().sizeDelta.y);
        }
    }
}
