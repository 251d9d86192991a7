using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// Drives a mono/sepia material through its shader properties: alpha, how dark the mono colour
	/// is, how strongly the colour is replaced, and the main colour.
	/// </summary>
	public class MonoSepiaMaterial
	{
		protected Material _mat;

		public MonoSepiaMaterial(Material mat)
		{
			_mat = mat;
		}

		public void SetAlpha(float alpha)
		{
			_mat.SetFloat(ScenarioFilterConfig.PropertyTextureAlpha, alpha);
		}

		public float GetAlpha()
		{
			return _mat.GetFloat(ScenarioFilterConfig.PropertyTextureAlpha);
		}

		public void SetMonoValue(float value)
		{
			_mat.SetFloat(ScenarioFilterConfig.PropertyDarkness, value);
		}

		public float GetMonoValue()
		{
			return _mat.GetFloat(ScenarioFilterConfig.PropertyDarkness);
		}

		public void SetStrengthValue(float value)
		{
			_mat.SetFloat(ScenarioFilterConfig.PropertyStrength, value);
		}

		/// <summary>
		/// Back to no replacement at all.
		/// </summary>
		public void InitializeStrength()
		{
			SetStrengthValue(0f);
		}

		public float GetStrengthValue()
		{
			return _mat.GetFloat(ScenarioFilterConfig.PropertyStrength);
		}

		public void SetColor(Color col)
		{
			_mat.SetColor(ScenarioFilterConfig.PropertyMainColor, col);
		}

		public Color GetColor()
		{
			return _mat.GetColor(ScenarioFilterConfig.PropertyMainColor);
		}
	}
}
