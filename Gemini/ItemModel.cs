/*
 * Holds the item screen's tab list and two UniRx subjects that let callers broadcast a category
 * change or a refresh request to whoever subscribed. Initialize rebuilds TabDataList from the
 * categories ItemService returns, one ItemTabData per category, in the order they are returned.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using UniRx;
using System.Collections.Generic;

namespace Gemini
{
    public class ItemModel: DefaultBinder
    {
        /// <summary>
        /// Subscribers get only the pushes made after they subscribe, because a Subject does not
        /// replay earlier values.
        /// </summary>
        private Subject<ItemCategoryEntity> changeCategory = new Subject<ItemCategoryEntity>();
        public IObservable<ItemCategoryEntity> OnChangeCategory => changeCategory;
        public void PushChangeCategory(ItemCategoryEntity itemCategory)
        {
            changeCategory.OnNext(itemCategory);
        }

        private Subject<Unit> refresh = new Subject<Unit>();
        public IObservable<Unit> OnRefresh => refresh;
        public void Refresh()
        {
            refresh.OnNext(Unit.Default);
        }

        public List<ItemTabData> TabDataList = new List<ItemTabData>();

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Clearing first means a repeated Initialize replaces the tabs instead of appending
            // duplicates.
            TabDataList.Clear();
            var itemCategories = ItemService.Instance.GetItemCategories();

            foreach (var category in itemCategories)
            {
                var itemTypeList = category.ItemTypeList;
                var tabData = new ItemTabData(category, itemTypeList);
                TabDataList.Add(tabData);
            }
        }

        public void Finalize(SceneModel model)
        {

        }

        public override void Bind(SceneModel model)
        {

        }
    }
}
