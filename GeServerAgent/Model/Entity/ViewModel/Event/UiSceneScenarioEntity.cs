using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Event
{
    /// <summary>The story scenes played when a screen is first opened, as the album lists them.</summary>
    public class UiSceneScenarioEntity
    {
        public UiSceneType UiSceneType { get; set; }
        public string BannerImageResourceId { get; set; }
        public List<string> ScenarioResourceIds { get; set; } = new List<string>();
    }
}
