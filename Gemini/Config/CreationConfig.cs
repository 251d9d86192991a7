/*
 * Holds fixed Japanese labels for the creation screens and builds three messages: a cancel
 * confirmation naming the recipe type, a recipe-unlocked notice and a learned-formation notice.
 */
using GeServerAgent.Model.Entity.Define;
using System;

namespace Gemini.Config
{
    public static class CreationConfig
    {
        public const string CancelLabel = "中止";
        public const string OpenedRecipeLabel = "レシピ解放";
        public const string ErrorLabel = "エラー";
        public const string ErrorDescription = "まだレシピは完成していません。";
        public const string FormationLabel = "陣形習得";
        public static string GetCancelDescription(RecipeType recipeType)
        {
            string recipeLabel = recipeType.GetLabel();
            // The recipe type's label appears twice here. The note line is split off with
            // Environment.NewLine, while GetFormationDescription ends with a literal "\n" instead.
            return recipeLabel + "を中止します。よろしいですか？" + Environment.NewLine + "※" + recipeLabel + "途中で中止した場合には素材は戻ります。";
        }
        public static string GetOpenedRecipeDescription(string recipeName)
        {
            return recipeName + "のレシピが解放されました。";
        }

        public static string GetFormationDescription(string formationName)
        {
            return "陣形「" + formationName + "」を思いつきました！" + "\n";
        }
    }
}
