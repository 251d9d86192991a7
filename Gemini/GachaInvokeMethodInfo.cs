/*
 * Carries a method name and an accompanying object, published through the tutorial model's Invoke.
 */
namespace Gemini
{
    public class GachaInvokeMethodInfo
    {
        public string MethodName { get; set; }

        public object ObjectType { get; set; }
    }
}
