/*
 * Holds the shared state and event streams of the creation screen: the selected recipe with a back
 * history, plus UniRx subjects through which panels announce selection, display-count changes,
 * closing, creation start and completion and list refreshes. These are plain Subjects that keep no
 * value, so subscribers see only events raised after they subscribe. It also computes how many
 * copies the player's free materials allow, and formats total creation times.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Service;
using Gemini.Tutorial;
using System;
using System.Collections.Generic;
using UniRx;

namespace Gemini
{
    public class CreationPageModel : PageModelBase
    {
        /// <summary>
        /// Used once the total reaches a day. The ddd specifier pads the day count to at least
        /// three digits, so 1 day 3 h 46 min 40 s shows as 001日03:46:40.
        /// </summary>
        public static readonly string timeSpanDetailFormat = @"ddd\日hh\:mm\:ss";
        /// <summary>
        /// hh is the hours component only, 0 to 23, so this short form is used just for totals
        /// under one day.
        /// </summary>
        public static readonly string timeSpanFormat = @"hh\:mm\:ss";

        /// <summary>選択中のレシピ</summary>
        RecipeEntity currentSelectRecipe;

        public RecipeType recipeType;

        /// <summary>選択中のレシピを取得</summary>
        public RecipeEntity CurrentSelectRecipe => currentSelectRecipe;

        /// <summary>レシピ選択のキャッシュ</summary>
        Stack<RecipeEntity> recipeCaches = new Stack<RecipeEntity>();
        /// <summary>レシピ選択</summary>
        Subject<RecipeEntity> selectRecipe = new Subject<RecipeEntity>();
        public IObservable<RecipeEntity> OnSelectRecipe => selectRecipe;

        /// <summary>
        /// レシピを選択する
        /// </summary>
        /// <param name="recipe">選択するレシピ</param>
        /// <param name="isFirst">選択後に前のレシピ選択状態をクリアする場合true</param>
        public void SelectRecipe(RecipeEntity recipe, bool isFirst = true)
        {
            // Example: select A with isFirst true, then B with isFirst false. A is pushed and B
            // becomes current, and DequeueRecipe then restores A and emits it again. If nothing
            // was selected before, the value pushed is null.
            if (isFirst)
            {
                recipeCaches.Clear();
            }
            else
            {
                recipeCaches.Push(currentSelectRecipe);
            }

            currentSelectRecipe = recipe;
            selectRecipe.OnNext(recipe);
        }

        /// <summary>
        /// 1つ前に選択したレシピを取得する
        /// </summary>
        public void DequeueRecipe()
        {
            // With an empty history nothing changes and no event is raised.
            if (recipeCaches.Count > 0)
            {
                var recipe = recipeCaches.Pop();
                currentSelectRecipe = recipe;
                selectRecipe.OnNext(recipe);
            }
        }

        /// <summary>
        /// レシピキャッシュ数を取得
        /// </summary>
        /// <returns>レシピキャッシュ数</returns>
        public int GetRecipeHistoryCount()
        {
            return recipeCaches.Count;
        }

        /// <summary>素材選択</summary>
        Subject<RecipeEntity.Material> selectMaterial = new Subject<RecipeEntity.Material>();
        public IObservable<RecipeEntity.Material> OnSelectMaterial => selectMaterial;

        /// <summary>
        /// 素材を選択
        /// </summary>
        /// <param name="material"></param>
        public void SelectMaterial(RecipeEntity.Material material)
        {
            selectMaterial.OnNext(material);
        }

        /// <summary>表示数変更</summary>
        Subject<int> changeNumberOfDisplay = new Subject<int>();
        public IObservable<int> OnChangeNumberOfDisplay => changeNumberOfDisplay;

        /// <summary>
        /// 表示数を変更
        /// </summary>
        /// <param name="number">取得するレシピの数</param>
        public void ChangeNumberOfDisplay(int number)
        {
            changeNumberOfDisplay.OnNext(number);
        }

        /// <summary>ダイアログを閉じる</summary>
        Subject<Unit> closeDialog = new Subject<Unit>();
        public IObservable<Unit> OnCloseDialog => closeDialog;

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public void CloseDialog()
        {
            closeDialog.OnNext(Unit.Default);
        }

        /// <summary>製作開始</summary>
        Subject<RecipeProgressEntity> startCreation = new Subject<RecipeProgressEntity>();
        public IObservable<RecipeProgressEntity> OnStartCreation => startCreation;

        /// <summary>
        /// 製作開始
        /// </summary>
        /// <param name="recipe"></param>
        public void StartCreation(RecipeProgressEntity recipe)
        {
            startCreation.OnNext(recipe);
        }

        /// <summary>製作完了</summary>
        Subject<Unit> completeCreation = new Subject<Unit>();
        public IObservable<Unit> OnCompleteCreation => completeCreation;

        /// <summary>
        /// 製作完了
        /// </summary>
        public void CompleteCreation()
        {
            completeCreation.OnNext(Unit.Default);
        }

        /// <summary>リストパネルの更新</summary>
        Subject<Unit> refreshList = new Subject<Unit>();
        public IObservable<Unit> OnRefreshList => refreshList;

        /// <summary>
        /// リストパネルの更新
        /// </summary>
        public void RefreshList()
        {
            refreshList.OnNext(Unit.Default);
        }

        CreationTutorialModel _tutorial = new CreationTutorialModel();
        public CreationTutorialModel Tutorial => _tutorial;

        /// <summary>
        /// 素材が足りる最大の作成数を求める
        /// </summary>
        /// <param name="recipe">対象のレシピ</param>
        /// <returns>作成可能な最大数</returns>
        public int GetMaxMaterial(RecipeEntity recipe)
        {
            // With no recipe the answer is 1.
            if (null == recipe)
            {
                return 1;
            }

            int max = 0;
            // Counts up one copy at a time and returns the first count at which any material would
            // run short. Example: 3 needed per copy with 10 held lets 3, 6 and 9 fit, but not 12,
            // so the result is 3. If the first copy already fails the result is 0, and a recipe
            // without materials runs to the 9999 cap.
            for (; max < 9999; max++)
            {
                foreach (var material in recipe.MaterialList)
                {
                    // The held amount is fetched again for every material at every count, so a
                    // large result means many service calls.
                    var haveCount = ItemService.Instance.GetFreeQuantity(material.item.ItemType,
                        material.item.Id,
                        material.accessoryPlusValue);
                    if (material.requiredQuantity * (max + 1) > haveCount)
                    {
                        return max;
                    }
                }
            }

            if (max != 0)
            {
                return max;
            }
            return 1;
        }


        /// <summary>
        /// 日時変換を含む必要時間文字列を取得
        /// </summary>
        /// <param name="second">1つ作成するのに必要な時間</param>
        /// <param name="quantity">作成数</param>
        public string CalculateCreationTimeMsg(long second, int quantity)
        {
            var time = CalculateCreationTime(second, quantity);
            if (time.Days >= 1)
                return time.ToString(timeSpanDetailFormat);
            else
                return time.ToString(timeSpanFormat);
        }

        public TimeSpan CalculateCreationTime(long second, int quantity)
        {
            // Seconds are converted to milliseconds as a double and multiplied by quantity. For
            // example, 90 s × 3 = 270 s, which shows as 00:04:30, and a quantity of 0 gives zero.
            return TimeSpan.FromMilliseconds(TimeSpan.FromSeconds(second).TotalMilliseconds * quantity);
        }

        /// <summary>
        /// Both lifecycle hooks are empty, so no setup or teardown happens when the scene model
        /// starts or ends.
        /// </summary>
        public override void Initialize(SceneModel model) { }
        public override void Finalize(SceneModel model) { }
    }
}
