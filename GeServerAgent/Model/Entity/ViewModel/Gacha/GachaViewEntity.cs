using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>A gacha as the gacha page shows it: its tab, its buttons' images and its payments.</summary>
    public class GachaViewEntity
    {
        public long GachaViewSettingId { get; set; }
        public long GachaId { get; set; }
        public GachaType GachaType { get; set; }
        public GachaTabType GachaTabType { get; set; }
        public GachaTabType2 GachaTabType2 { get; set; }
        public string MenuResourceId { get; set; }
        /// <summary>The banner shown when the gacha has no pages.</summary>
        public string BannerResourceId { get; set; }
        public string WarningText { get; set; }
        public List<GachaPageEntity> Pages { get; set; } = new List<GachaPageEntity>();
        public string SingleButtonResourceId { get; set; }
        public string MultipleButtonResourceId { get; set; }
        public string SingleButtonDiscountResourceId { get; set; }
        public string MultipleButtonDiscountResourceId { get; set; }
        public List<GachaPaymentEntity> GachaPayment { get; set; } = new List<GachaPaymentEntity>();
        public long GachaStepUpId { get; set; }
        /// <summary>The step-up progress, set by the page once it has been loaded.</summary>
        public GachaStepUpEntity GachaStepUpEntity { get; set; }
        public NHourProductEntity NHourProduct { get; set; }

        public bool IsStepUpGacha => GachaType == GachaType.Step;

        public NHourProductEntity GetNHourProduct() => NHourProduct;
    }
}
