/*
 * Carries a method name and an object value as plain settable data.
 */
namespace Gemini
{
    using UnityEngine;
    public class HomeInvokeMethodInfo
    {
        public string MethodName { get; set; }

        public object ObjectType { get; set; }
    }
}
