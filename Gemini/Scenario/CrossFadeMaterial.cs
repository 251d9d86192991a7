/*
 * Drives a cross-fade shader material: front and back textures blended by _Value, a main color,
 * and a sub color with its own overwrite flag. SetSubParam copies the current main color and
 * overwrite flag into the sub slots, so it has to be called after SetColor.
 */
using UnityEngine;

namespace Gemini.Scenario
{
	public class CrossFadeMaterial
	{
		private Material _mat;
		private bool _useOverWrite = false;
		private bool _subOverWrite = false;

		public bool BGFadeMode { get; set; } = false;

		public CrossFadeMaterial(Material mat)
		{
			_mat = mat;
		}

		public void SetFrontTexture(Texture front)
		{
			_mat.SetTexture("_MainTex", front);
		}

		public Texture GetFrontTexture()
		{
			return _mat.GetTexture("_MainTex");
		}

		public void SetBackTexture(Texture back)
		{
			_mat.SetTexture("_BackTex", back);
		}

		public Texture GetBackTexture()
		{
			return _mat.GetTexture("_BackTex");
		}

		public void SetCrossValue(float value)
		{
			_mat.SetFloat("_Value", value);
		}

		public void SetSubParam()
		{
			SetSubOverWrite();
            SetSubColor();

		}
		private void SetSubOverWrite()
		{
			_subOverWrite = _useOverWrite;
		}

		private void SetSubColor()
		{
			_mat.SetInt("_OverWriteSubColor", _subOverWrite ? 1 : 0);
			_mat.SetColor("_SubColor", GetColor());
		}


		public float GetCrossValue()
		{
			return _mat.GetFloat("_Value");
		}

		public void SetColor(Color col, bool useOverWrite = false)
		{
            SetOverWriteColor(useOverWrite);
			// Outside BGFadeMode, every SetColor call turns the sub-color overwrite off in the
			// material.
			if(!BGFadeMode)_mat.SetInt("_OverWriteSubColor", 0);
            _mat.SetColor("_MainColor", col);

		}

        public void SetOverWriteValue(float overWriteValue)
        {
            _mat.SetFloat("_OverWriteValue", overWriteValue);
        }

        private void SetOverWriteColor(bool useOverWrite)
        {
            // The material is written only when the flag changes. The cached flag starts false, so
            // the material keeps its own initial value until true is first passed.
            if(_useOverWrite != useOverWrite)
            {
                _useOverWrite = useOverWrite;
                _mat.SetInt("_OverWriteMainColor", _useOverWrite ? 1 : 0);
            }
        }

		public Color GetColor()
		{
			return _mat.GetColor("_MainColor");
		}
	}
}
