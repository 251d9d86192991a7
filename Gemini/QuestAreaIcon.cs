/*
 * Holds a recipe for a quest area cell and passes it to OnClick when the icon button is tapped.
 * Refresh replaces the stored recipe each time, and the isBound flag makes sure the button handler
 * is added only once, so repeated refreshes never make one tap fire twice.
 */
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
        /// Set by the first Bind call and never reset in this class, so the handler added then
        /// stays for the life of the icon.
        /// </summary>
        private bool isBound;

        /// <summary>
        /// The click handler is added on the first call only; later calls update the recipe
        /// that OnClick receives.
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
            if (isBound)
            {
                return;
            }
            isBound = true;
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
