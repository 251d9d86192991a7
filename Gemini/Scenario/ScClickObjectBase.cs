/*
 * Adds nothing to ScFocusClickBase and inherits its behavior unchanged.
 */
namespace Gemini.Scenario
{
    public class ScClickObjectBase : ScFocusClickBase
    {
    }
}
