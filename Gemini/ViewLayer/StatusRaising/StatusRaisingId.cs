/*
 * Wraps a single string target key that stays publicly settable after construction.
 */
namespace ViewLayer.StatusRaising
{
    public class StatusRaisingId
    {
        public string TargetKey { get; set; }

        public StatusRaisingId(string targetKey)
        {
            TargetKey = targetKey;
        }
    }
}
