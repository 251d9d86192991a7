/*
 * Groups the cooking tutorial's two panel models. Each is created once together with this object,
 * and the getters always return that same instance, so publishers and subscribers share the same
 * subjects.
 */
namespace Gemini.Tutorial
{
	public class CreationTutorialModel
	{
		private CreationsPanelForTutorial _creationsPanel = new CreationsPanelForTutorial();
		private CreationRecipePanelForTutorial _recipePanel = new CreationRecipePanelForTutorial();

		///<summary>料理一覧パネルのModelクラスを返します</summary>
		public CreationsPanelForTutorial CreationsPanel { get { return _creationsPanel; } }

		///<summary>レシピ図鑑パネルのModelクラスを返します</summary>
		public CreationRecipePanelForTutorial RecipePanel { get { return _recipePanel; } }
	}
}
