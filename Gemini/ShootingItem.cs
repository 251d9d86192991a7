/*
 * Moves a pickup sideways each unpaused frame and destroys it once its local X reaches MaxBulletX.
 * When it touches a collider tagged STGChara, it either grants a reborn item or adds the
 * configured score value, plays the matching sound and destroys itself. SetManager must supply the
 * ShootingManager before Update runs, and SetItemFlag picks which of the two child visuals shows.
 */
using UnityEngine;

namespace Gemini
{
	public class ShootingItem : MonoBehaviour
	{
		[SerializeField] public ShootingManager shootingManager;
		[SerializeField] public GameObject ScoreItemObject;
		[SerializeField] public GameObject RebornItemObject;

		public float bulletXSpeed = 0.05f;
		public bool isScoreItem = true;
		public const float MaxBulletX = 700f;
		void Update ()
		{
			if(shootingManager.isPause) return;
			// Step per frame is bulletXSpeed times config.ItemSpeed with no delta time, e.g. 0.05
			// * 2 gives 0.1 units per frame.
			this.gameObject.transform.Translate( bulletXSpeed * shootingManager.config.ItemSpeed, 0, 0 );
			if(isRemovePosition()) Destroy(this.gameObject);
		}

		public void SetItemFlag(bool isScoreItemFlag)
		{
			isScoreItem = isScoreItemFlag;
			ScoreItemObject.gameObject.SetActive(isScoreItem);
			RebornItemObject.gameObject.SetActive(!isScoreItem);
		}

		public void SetManager(ShootingManager inputManager)
		{
			shootingManager = inputManager;
		}

		void OnTriggerEnter2D(Collider2D triggerObject)
		{
			if(triggerObject.CompareTag("STGChara"))
			{
				if(!isScoreItem)
				{
					shootingManager.directingManager.PlaySeRebornItem();
					shootingManager.playerManager.UseRebornItem();
				}
				else
				{
					shootingManager.directingManager.PlaySeScoreItem();
					shootingManager.scoreManager.AddItemScore(shootingManager.config.ScoreItemValue);
				}
				Destroy(this.gameObject);
			}
		}

		public bool isRemovePosition()
		{
			return this.gameObject.transform.GetLocalX() >= MaxBulletX;
		}
	}
}
