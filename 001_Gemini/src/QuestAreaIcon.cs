using UnityEngine;
using UnityEngine.UI;
using System;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace Gemini
{
    /// <summary>
    /// クエストエリアにあるアイコン
    /// </summary>
    public class QuestAreaIcon : IconBase
    {
        [SerializeField]
        private Text areaName;
        public RecipeEntity RecipeEntity { get; private set; }

        public Action<RecipeEntity> OnClick { get; set; }

        /// <summary>
        /// Each call adds another click handler, so refreshing the same icon repeatedly fires
        /// OnClick once per refresh.
        /// </summary>
        public void Refresh(RecipeEntity recipe)
        {
            Initialize(recipe);
        }

        private void Initialize(RecipeEntity recipe)
        {
            RecipeEntity = recipe;
            Bind();
        }

        private void Bind()
        {            
            IconButton.OnClick(_ => OnClick?.Invoke(this.RecipeEntity));
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
            return;
        }

        protected override void OnUnselect()
        {
            return;
        }
    }
}
