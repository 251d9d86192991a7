// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): as in Unity on any platform but
// Android, a Java object cannot be made; callers check Application.platform first.
using System;

namespace UnityEngine
{
    public partial class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new Exception("AndroidJavaObject is only supported on Android (" + className + ")");
        }

        protected AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) => throw new InvalidOperationException();
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => throw new InvalidOperationException();
        public void CallStatic(string methodName, params object[] args) => throw new InvalidOperationException();
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => throw new InvalidOperationException();
        public FieldType Get<FieldType>(string fieldName) => throw new InvalidOperationException();
        public FieldType GetStatic<FieldType>(string fieldName) => throw new InvalidOperationException();
        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw new Exception("AndroidJavaClass is only supported on Android (" + className + ")");
        }
    }

    public delegate void AndroidJavaRunnable();
}
