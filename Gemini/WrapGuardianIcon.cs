/*
 * Draws one guardian cell in a recycled list on top of `WrapIconBase`, which supplies `_data` and
 * `_isDirty`. `Refresh` creates a `GuardianIcon` child the first time and wires its button to
 * forward clicks to the data's `OnClick`. Later calls only swap the guardian when it differs. Each
 * refresh then sets button interactivity and, in the EnhanceGuardian situation, the info text and
 * tint. It then shows or hides the plus value. `LateUpdate` re-runs `Refresh` while the dirty flag
 * is set.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class WrapGuardianIcon : WrapIconBase
	{
		/// <summary>绘制到图标上的信息文本</summary>
		[SerializeField]
		private Text infoText;

		protected GuardianIcon _guardianIcon;

		public new WrapGuardianListViewData Data
		{
			get
			{
				return (WrapGuardianListViewData)_data;
			}
		}

		public GuardianIcon GuardianIcon
		{
			get
			{
				return _guardianIcon;
			}
		}

		private static Color SelectedColor = new Color(0.32f, 0.32f, 0.32f, 1f);

		private static Color UnselectedColor = new Color(1f, 1f, 1f, 1f);

		private static Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		private void Start()
		{
		}

		protected void OnClick(Button btn)
		{
			if (Data.OnClick != null)
			{
				Data.OnClick(Data);
			}
		}

		private void LateUpdate()
		{
			if (_isDirty && _data != null)
			{
				Refresh(Data);
			}
		}

		public virtual void Refresh(WrapGuardianListViewData data)
		{
			_data = data;
			if (_guardianIcon == null)
			{
				// Created once per cell under this transform, and its click is wired only then, so
				// reused cells keep that one handler.
				_guardianIcon = GuardianIcon.GetInstance(Data.Guardian, base.transform, GuardianIcon.UsingSituation.EnhanceList);
				_guardianIcon.IconButton.OnClick(OnClick);
			}
			else if (_guardianIcon.Guardian != Data.Guardian)
			{
				// A recycled cell shows the guardian of its current data.
				_guardianIcon.Refresh(Data.Guardian);
			}
			// Moves the info text to the last sibling so it draws above the guardian icon created
			// under the same parent.
			infoText.transform.SetAsLastSibling();
			_guardianIcon.IconButton.interactable = Data.ButtonIntertractable;
			if (InSituation(WrapGuardianListViewData.UsingSituationEnum.EnhanceGuardian))
			{
				infoText.fontSize = 21;
				infoText.text = "";
				// As in the accessory cell, the selected text overrides the base text when both
				// apply.
				if (Data.IsBase)
				{
					infoText.text = "ベース\r\n選択中";
				}
				if (_data.IsSelected)
				{
					infoText.text = "選択中";
				}
				SetColor(GetSelectedColor(Data.IsSelected, Data.ShowAsDisabled));
			}
			// A plus value of 0 or none hides the text; 5 shows "+5".
			_guardianIcon.PlusValueText.enabled = (0 < Data.Guardian.PlusValue);
			if (_guardianIcon.PlusValueText.enabled)
			{
				_guardianIcon.PlusValueText.text = string.Format("+{0}", Data.Guardian.PlusValue.Value);
			}
		}

		protected Color GetSelectedColor(bool selected, bool showAsDisabled)
		{
			// Selected and disabled gives 0.32 × 0.5 = 0.16 per RGB channel.
			return (selected ? SelectedColor : UnselectedColor) * (showAsDisabled ? DisabledColor : Color.white);
		}

		private void SetColor(Color col)
		{
			_guardianIcon.SetColor(col);
		}

		private bool InSituation(params WrapGuardianListViewData.UsingSituationEnum[] situations)
		{
			// With no bound data or no situations given this returns true; otherwise it is true
			// when the data's situation matches any listed one.
			if (_data == null || situations.Length == 0)
			{
				return true;
			}
			return situations.Any((WrapGuardianListViewData.UsingSituationEnum s) => Data.UsingSituation == s);
		}
	}
}
