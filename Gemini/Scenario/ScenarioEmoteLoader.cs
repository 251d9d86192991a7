/*
 * Loads an emote character into a slot through the scenario emote player, reusing and saving emote
 * data in the command loader cache. It then registers the character with the slot manager and
 * reports OnCompleted.
 */
namespace Gemini.Scenario
{
	public class ScenarioEmoteLoader
	{
        public System.Action OnCompleted { get; set; }
		private ScenarioMainModel _scenarioMainModel;

		public ScenarioEmoteLoader(ScenarioMainModel scenarioMainModel)
		{
			_scenarioMainModel = scenarioMainModel;
		}

		public void Load(int slot, long unitId, int variationNo)
		{
			var character = _scenarioMainModel.CharacterSlotManager.GetSlotCharacter(slot);
			var fileName = Gemini.Config.ScenarioConfig.CombineUnitIdVariationNo(unitId,variationNo);
			// If the slot already holds the same emote file, nothing is loaded and only the
			// callback fires.
			if(character.IsEmote && character.FileName == fileName)
			{
				OnCompleted?.Invoke();
				return;
			}
			var resourceName = Gemini.Config.EmoteResourceConfig.GetEmoteType2AssetName(unitId,variationNo,"mid");

			// Any emote data the player hands back is saved under resourceName, so a later Load
			// can pass it in as cache.
			_scenarioMainModel.ScenarioMainEmotePlayer.CallBackEmoteData = (sender) =>
			{
				if(sender == null){
					return;
				}
				_scenarioMainModel.CommandLoader.SaveResourceData(resourceName,true,sender);
			};

			var cache = _scenarioMainModel.CommandLoader.GetCacheData(resourceName,true);
			_scenarioMainModel.ScenarioMainEmotePlayer.SetPSBFileForPlayer(slot, unitId, variationNo, (sender) =>
			{
				SetSlotManager(slot,fileName,sender);

				var col = sender.mainColor;
				// The new emote is made fully transparent before the callback runs.
				col.a = 0f;
				sender.mainColor = col;
				OnCompleted?.Invoke();
			},_scenarioMainModel,cache?.Data?.EmoteData);

		}

        private void SetSlotManager(int slot, string fileName, global::EmotePlayer emote)
        {
            _scenarioMainModel.CharacterSlotManager.Set(slot,fileName,emote);
            
        }
        
        private void SetFilterColor(global::EmotePlayer emote)
        {
        }

	}
}
