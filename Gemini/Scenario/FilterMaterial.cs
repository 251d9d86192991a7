using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// A scenario filter ("monochrome", "sepia", or none) as the mono/sepia shader's properties: the
	/// mono flag, full strength, and white or the sepia colour.
	/// </summary>
	public class FilterMaterial
	{
		protected Material _mat;
		private string _filterName;

		public FilterMaterial(Material mat)
		{
			_mat = mat;
		}

		public FilterMaterial(string filterName)
		{
			_filterName = filterName;
		}

		public void SetFilter(string filterName)
		{
			_filterName = filterName;
		}

		/// <summary>
		/// Writes the filter to this filter's own material.
		/// </summary>
		public void UpdateMaterial()
		{
			UpdateMaterial(_mat);
		}

		/// <summary>
		/// Writes the filter to the material given; any other name than the two filters clears it.
		/// </summary>
		public void UpdateMaterial(Material mat)
		{
			if (mat == null)
			{
				return;
			}
			var filtered = _filterName == ScenarioFilterConfig.FilterNameSepia || _filterName == ScenarioFilterConfig.FilterNameMonochrome;
			var color = _filterName == ScenarioFilterConfig.FilterNameSepia ? ScenarioColorEffect.GetSepia() : Color.white;
			mat.SetInt(ScenarioFilterConfig.PropertyMonoFlag, filtered ? 1 : 0);
			mat.SetFloat(ScenarioFilterConfig.PropertyStrength, filtered ? 1f : 0f);
			mat.SetColor(ScenarioFilterConfig.PropertyMainColor, color);
		}
	}
}
