using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>How an expedition went and what it brought back; the meal taken is kept to send the squad again.</summary>
    public class ExpeditionResultEntity
    {
        public int ExpeditionSquadNum { get; set; }
        public ExpeditionSuccessType SuccessType { get; set; }
        public List<ExpeditionResultItemEntity> ResultItem { get; set; } = new List<ExpeditionResultItemEntity>();
        public long? mealID { get; set; }
        public int? mealQuantity { get; set; }
    }
}
