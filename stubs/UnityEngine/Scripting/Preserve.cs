// Stand-in for Unity's UnityEngine.Scripting: marks code the linker keeps (no effect here).
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor |
                    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate,
                    Inherited = false)]
    public partial class PreserveAttribute : Attribute { }
}
