/*
 * Shows formation progress after a link, using two thresholds at 4 and 12 points. A drop or an
 * unchanged point count, or a start at 12 or more, hides everything. Crossing the next threshold
 * shows the level-up object. Otherwise a progress counter of (threshold − next + 1) / 2 is shown
 * by integer division; for example, 1→2 gives (4−2+1)/2 = 1, and 4→6 gives (12−6+1)/2 = 3.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	/// <summary>
	/// リンク時のアニメ
	/// </summary>
	public class BattleLinkAnimation : MonoBehaviour
    {

        /// <summary>
        /// レベルアップ
        /// </summary>
	    [SerializeField]
	    private GameObject formationLevelUp;

        /// <summary>
        /// プログレス
        /// </summary>
	    [SerializeField]
	    private GameObject formationProgress;

        /// <summary>
        /// 陣形発動まで
        /// </summary>
	    [SerializeField]
	    private Image[] formationNumbers;

        /// <summary>
        /// 陣形テキストを決定する処理
        /// </summary>
        public void SetFormationText(int prevPoint, int nextPoint) {
			if (prevPoint >= nextPoint) {
				// 後退
				HideFormation();
			} else if (prevPoint < 4) {
				// 陣形i1
				if (nextPoint >= 4) {
					ShowLevelUp();
				} else {
					ShowProgress((4 - nextPoint + 1) / 2);
				}
			} else if (prevPoint < 12) {
				// 陣形i2
				if (nextPoint >= 12) {
					ShowLevelUp();
				} else {
					ShowProgress((12 - nextPoint + 1) / 2);
				}
			} else {
				// 陣形レベルマックス
				HideFormation();
			}
		}

        /// <summary>
        /// 陣形を表示しないようにする
        /// </summary>
        private void HideFormation() {
		    formationLevelUp.SetActive(false);
		    formationProgress.SetActive(false);
        }

        /// <summary>
        /// 陣形レベルアップ表示
        /// </summary>
		private void ShowLevelUp() {
			formationLevelUp.SetActive(true);
			formationProgress.SetActive(false);
		}

        /// <summary>
        /// 陣形進捗表示
        /// </summary>
        /// <param name="number"></param>
		private void ShowProgress(int number) {
			formationLevelUp.SetActive(false);
			formationProgress.SetActive(true);

			// Only the image whose index equals number is active. A number outside the array
			// leaves all of them hidden.
			for (int i = 0; i < formationNumbers.Length; i++) {
				formationNumbers[i].gameObject.SetActive(i == number);
			}
		}
	}
}
