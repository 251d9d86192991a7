/*
 * Holds an EnhanceTargetType and a string target key, both assigned once in the constructor and
 * read-only from outside.
 */
using Gemini.Party;

namespace ViewLayer.Enhance
{
    public class EnhancementId
    {
        public EnhanceTargetType EnhanceTargetType { get; private set; }
        public string TargetKey { get; private set; }

        public EnhancementId(EnhanceTargetType enhanceTargetType, string targetKey)
        {
            EnhanceTargetType = enhanceTargetType;
            TargetKey = targetKey;
        }
    }
}
