/*
 * Shows one box of a box gacha as a numbered treasure chest whose look follows its state: opened,
 * current, or not yet opened. Refresh is the single entry point, the two chest buttons are exposed
 * for callers to hook up, and selection has no visual effect here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	/// 宝箱アイコンクラス
	/// </summary>
	public class BoxGachaTreasureBoxIcon : IconBase {
		public enum BoxGachaTreasureState {
			/// <summary> 未開封 </summary>
			UnOpen,
			/// <summary> 現在使用中のもの </summary>
			Current,
			/// <summary> 開封済み </summary>
			Open
		}

		[SerializeField] private Button closeButton;
		[SerializeField] private Button openButton;
		[SerializeField] private Image Close;
		[SerializeField] private Image Open;
		[SerializeField] private Image Lock;

		[SerializeField] private Text number;

		///<summary> 閉じている宝箱ボタン </summary>
		public Button CloseButton { get { return closeButton; } }
		///<summary> 開いている宝箱ボタン </summary>
		public Button OpenButton { get { return openButton; } }

		/// <summary>
		/// Each state switches the open, closed and lock images on or off, and the label is written
		/// afterwards in every case, so boxNumber 3 shows "3回目".
		/// </summary>
		public void Refresh(int boxNumber, BoxGachaTreasureState state) {

			switch (state) {
				// Opened boxes are dimmed to half-gray on both the chest and its label.
				case BoxGachaTreasureState.Open: {
					Open.gameObject.SetActive(true);
					Close.gameObject.SetActive(false);
					Lock.gameObject.SetActive(false);
					Open.color = new Color(0.5f, 0.5f, 0.5f);
					number.color = new Color(0.5f, 0.5f, 0.5f);
					break;
				}
				// The current box keeps the closed chest and gets a yellow label (1, 1, 0).
				case BoxGachaTreasureState.Current: {
					Open.gameObject.SetActive(false);
					Close.gameObject.SetActive(true);
					Lock.gameObject.SetActive(false);
					number.color = new Color(1f, 1f, 0f);
					break;
				}
				case BoxGachaTreasureState.UnOpen: {
					Open.gameObject.SetActive(false);
					Close.gameObject.SetActive(true);
					Lock.gameObject.SetActive(true);
					break;
				}
			}
			number.text = boxNumber + "回目";
		}

		private void Bind() {

		}

		public override void Dispose() {
			base.Dispose();
		}

		protected override void OnSelect() {
		}

		protected override void OnUnselect() {
		}
	}
}
