/*
 * Fills an enemy squad badge. SetIcon puts the given sprite in the centre, shows the boss marker
 * when asked, and picks a matching background and frame pair from the serialized sprites by squad
 * type.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
	/// <summary>
	/// 部隊情報アイコンクラス
	/// </summary>
	public class EnemySquadIcon : MonoBehaviour {
		[SerializeField]
		private Image back;
		[SerializeField]
		private Image icon;
		[SerializeField]
		private Image frame;

		[SerializeField]
		private Image boss;

		[SerializeField]
		private Sprite powerBack;
		[SerializeField]
		private Sprite powerFrame;
		[SerializeField]
		private Sprite technicBack;
		[SerializeField]
		private Sprite technicFrame;
		[SerializeField]
		private Sprite blessBack;
		[SerializeField]
		private Sprite blessFrame;

		public void SetIcon(Sprite sp, EnemySquadType enemySquadType, bool isBoss) {
			icon.sprite = sp;
			boss.gameObject.SetActive(isBoss);

			// Power, Technic and Bless each map to their own back and frame sprites, and any other
			// type leaves the previous back and frame in place.
			switch (enemySquadType) {
				case EnemySquadType.Power: {
					back.sprite = powerBack;
					frame.sprite = powerFrame;
					break;
				}
				case EnemySquadType.Technic: {
					back.sprite = technicBack;
					frame.sprite = technicFrame;
					break;
				}
				case EnemySquadType.Bless: {
					back.sprite = blessBack;
					frame.sprite = blessFrame;
					break;
				}
			}
		}
	}
}
