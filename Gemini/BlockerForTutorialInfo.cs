/*
 * Carries the method name that an event asks BlockerForTutorial to invoke.
 */
namespace Gemini
{
    public class BlockerForTutorialInfo
    {
        public string MethodName { get; set; }
    }
}
