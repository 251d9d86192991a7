/*
 * Holds either a unit or a guardian in one untyped field, so readers must check its runtime type.
 * VariationNumber stays 0 unless it is set after construction.
 */
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini
{
	public class ZoomEntity
	{
		/// <summary>
		/// ユニット、ガーディアンのエンティティ
		/// </summary>
		public object Entity;

		public int VariationNumber;

		public ZoomEntity(UnitEntity unit)
		{
			Entity = unit;
		}

		public ZoomEntity(GuardianEntity guardian)
		{
			Entity = guardian;
		}
	}
}
