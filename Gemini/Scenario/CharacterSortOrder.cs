/*
 * Passes every character returned by the slot manager to SetOrder, along with the requested order.
 */
namespace Gemini.Scenario
{
    public partial class CharacterSortOrder
    {
        private ScenarioMainModel _scenarioMainModel;

        public CharacterSortOrder(ScenarioMainModel scenarioMainModel)
        {
            _scenarioMainModel = scenarioMainModel;
        }

        public void Sort(int slot, int order)
        {
            var characters = _scenarioMainModel.CharacterSlotManager.GetAllCharacters();
            for(int i=0 ; i<characters.Length;i++)
            {
                var character = characters[i];
                // The array index is compared with slot, so only the character at that index gets
                // isOrderDown false; every other one gets true.
                if(i == slot)
                {
                    SetOrder(slot, character, order, false);
                }
                else
                {
                    SetOrder(slot, character, order, true);
                }

            }

        }
        private void SetOrder(int slot,CharacterSlotManager.CharacterStandInfo character, int order, bool isOrderDown)
        {
        }
    }
}
