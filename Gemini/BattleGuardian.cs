/*
 * Holds one guardian's battle display data: its stage unit entity plus a stand image and a Spine
 * animation loaded from the guardian's resource ids. InitializeAsync awaits the image and then the
 * animation, in that order, and Release drops every reference.
 */
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using Gemini.Resource;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
	public class BattleGuardian
	{
		public StageUnitEntity Entity { get; private set; }

		public string GuardianName
		{
			get
			{
				return Entity.Name;
			}
		}

		public GuardianIcon Icon { get; private set; }

		public Sprite Image { get; private set; }

		public GameObject SpineAnimation { get; private set; }

		public async Task InitializeAsync(BattleModel battle, StageUnitEntity entity)
		{
			Entity = entity;
			var guardian = entity.GetGuardian();
			Image = await GuardianStandImageSetting.CreateInstance(guardian.IconResourceId).Load(true);
			SpineAnimation = await SpineAnimationManager.Instance.LoadMonsterAnimationAsync(guardian.SpineResourceId);
		}

		public void Release()
		{
			Entity = null;
			Icon = null;
			Image = null;
			SpineAnimation = null;
		}

	}
}
