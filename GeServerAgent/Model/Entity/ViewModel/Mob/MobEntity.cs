namespace GeServerAgent.Model.Entity.ViewModel.Mob
{
    /// <summary>A minor character that can be voted for.</summary>
    public class MobEntity
    {
        public long id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string resourcePath { get; set; }
    }
}
