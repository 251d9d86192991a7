/*
 * Holds a callback so that OnState runs it at most once, because the reference is cleared after
 * the first call.
 */
namespace Gemini.Scenario {
	using UnityEngine; 
	using System; 

	public class ScenarioClickBattleMedals {
		Action _battleNextState;
		public ScenarioClickBattleMedals(Action battleNextState) {
			_battleNextState = battleNextState;
		}

		public void OnState() {
			_battleNextState?.Invoke();
			_battleNextState = null;
		}
	}
}
