/*
 * Lets callers read the inherited material or destroy it; after DestroyMaterial the getter returns
 * null and further calls do nothing.
 */
namespace Gemini.Scenario {
	using UnityEngine; 

	public class ScenarioFilterMaterial : FilterMaterial {
		public ScenarioFilterMaterial(Material mat) : base(mat) { }
		public void DestroyMaterial() {
			if(_mat != null) {
				GameObject.Destroy(_mat);
				_mat = null;
			}
		}

		public Material GetFilterMaterial() {
			return _mat;
		}
	}
}
