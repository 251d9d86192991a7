/*
 * Runs an async load with buttons disabled through the supplied callback, then invokes the
 * completion callback and re-enables the buttons. A null onLoad skips straight to completion.
 */
namespace Gemini.Scenario {
	using UnityEngine; 
	using System.Threading.Tasks; 
	using System; 

	public class ScenarioResourceLoader {
		Action<bool> _buttonEnableAct;
		public ScenarioResourceLoader(Action<bool> act) {
			_buttonEnableAct = act;
		}

		public async Task Load(Func<Task> onLoad, Action onCompleted) {
			_buttonEnableAct?.Invoke(false);
			if(onLoad != null) {
				await onLoad();
			}
			onCompleted?.Invoke();
			_buttonEnableAct?.Invoke(true);
		}
	}
}
