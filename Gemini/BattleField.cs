/*
 * Holds battlefield layout data as an asset: enemy positions for one, two or three enemies, nine
 * character positions, center points and a default unit scale. A caller sets the formation,
 * transform and enemy count at runtime. These values live on the asset object, so every user of
 * the same asset sees the last values set. GetOrigin sends enemies to the enemy layouts and
 * characters to the slot their formation position names.
 */
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;

namespace Gemini
{
	[CreateAssetMenu(menuName = "Gemini/BattleField")]
	public class BattleField : ScriptableObject
	{
		[SerializeField]
		Vector3 enemy1Origin = Vector3.zero;

		[SerializeField]
		Vector3[] enemy2Origins = new Vector3[2] { Vector3.zero, Vector3.zero };

		[SerializeField]
		Vector3[] enemy3Origins = new Vector3[3] { Vector3.zero, Vector3.zero, Vector3.zero };

		[SerializeField]
		Vector3[] characterOrigins = new Vector3[9] { Vector3.zero, Vector3.zero, Vector3.zero,
													 Vector3.zero, Vector3.zero, Vector3.zero,
													 Vector3.zero, Vector3.zero, Vector3.zero };

		[SerializeField]
		Vector3 center = Vector3.zero;

		[SerializeField]
		Vector3 enemyGroupCenter = Vector3.zero;

		[SerializeField]
		float defaultUnitScale = 0f;

		/// <summary>
		/// Stores enemy count minus one; the default 2 selects the three-enemy layout until
		/// SetEnemiesCount is called.
		/// </summary>
		int enemiesCount = 2;
		Transform transform;

		BattleFormationEntity formation;

		public void SetFormation(BattleFormationEntity formation)
		{
			this.formation = formation;
		}

		public void SetTransform(Transform t)
		{
			transform = t;

		}

		public void SetEnemiesCount(int count)
		{
			enemiesCount = count - 1;
		}

		/// <summary>
		/// Reads formation, so SetFormation must come first; IsMiddle and IsBack check the other
		/// rows the same way.
		/// </summary>
		public bool IsFront(int index)
		{
			var position = formation.Positions[index];

			return
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.FRONT_0 ||
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.FRONT_1 ||
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.FRONT_2;
		}

		public bool IsMiddle(int index)
		{
			var position = formation.Positions[index];

			return
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.CENTER_0 ||
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.CENTER_1 ||
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.CENTER_2;
		}

		public bool IsBack(int index)
		{
			var position = formation.Positions[index];

			return
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.BACK_0 ||
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.BACK_1 ||
				position == GeServerAgent.Model.Entity.Define.BattleFormationPosition.BACK_2;
		}

		public Vector3 GetOrigin(BattleUnitIndex index)
		{
			if (!index.IsEnemy)
			{
				return GetCharacterOrigin(index.Value);
			}

			return GetEnemyOrigin(index.Value);
		}

		public Vector3 GetEnemyOrigin(int index)
		{
			// Stored 1 (two enemies) uses enemy2Origins and 2 (three enemies) uses enemy3Origins.
			// Any other value, one enemy or four or more, falls back to enemy1Origin. For example,
			// SetEnemiesCount(3) followed by index 1 returns enemy3Origins[1].
			switch (enemiesCount)
			{
				case 1:
					return enemy2Origins[index];
				case 2:
					return enemy3Origins[index];
			}

			return enemy1Origin;
		}

		public Vector3 GetCharacterOrigin(int index)
		{

			// The formation position's enum value is the slot index into the nine character
			// origins.
			return characterOrigins[(int)formation.Positions[index]];
		}

		public Vector3 GetFormationOrigin(int index)
		{
			return characterOrigins[index];
		}

		public Vector3 Center
		{
			get
			{
				return center;
			}
		}

		public Vector3 GroupCenter
		{
			get
			{
				// Returns character slot 4, not the center field.
				return characterOrigins[4];
			}
		}

		public Vector3 EnemyGroupCenter
		{
			get
			{
				return enemyGroupCenter;
			}
		}

		public float DefaultUnitScale
		{
			get
			{
				return defaultUnitScale;
			}
		}

		public BattleFormationEntity Formation
		{
			get
			{
				return formation;
			}
		}

		public Transform Transform
		{
			get
			{
				return transform;
			}
		}

	}
}
