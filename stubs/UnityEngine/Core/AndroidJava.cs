// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass). The device it stands for
// answers the storage questions the game asks at boot: android.os.StatFs (free blocks of the file
// system that holds a path, read from this machine) and android.os.Build$VERSION (SDK_INT). Any other
// Java class cannot be made, as on a platform without Java.
using System;
using System.IO;

namespace UnityEngine
{
    public partial class AndroidJavaObject : IDisposable
    {
        /// <summary>The Android API level the stand-in device reports.</summary>
        public const int SdkInt = 30;

        const long BlockSize = 4096;

        readonly string _className;
        readonly object[] _args;

        public AndroidJavaObject(string className, params object[] args)
        {
            if (className != "android.os.StatFs")
            {
                throw new Exception("AndroidJavaObject is only supported on Android (" + className + ")");
            }
            _className = className;
            _args = args;
        }

        protected AndroidJavaObject(string className)
        {
            _className = className;
        }

        public void Call(string methodName, params object[] args) => throw new InvalidOperationException();

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "getBlockSizeLong":
                case "getBlockSize":
                    return (ReturnType)Convert.ChangeType(BlockSize, typeof(ReturnType));
                case "getAvailableBlocksLong":
                case "getAvailableBlocks":
                    var free = new DriveInfo(Path.GetFullPath((string)_args[0])).AvailableFreeSpace / BlockSize;
                    return (ReturnType)Convert.ChangeType(Math.Min(free, typeof(ReturnType) == typeof(int) ? int.MaxValue : long.MaxValue), typeof(ReturnType));
            }
            throw new InvalidOperationException(_className + "." + methodName);
        }

        public void CallStatic(string methodName, params object[] args) => throw new InvalidOperationException();
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => throw new InvalidOperationException();
        public FieldType Get<FieldType>(string fieldName) => throw new InvalidOperationException();

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (_className == "android.os.Build$VERSION" && fieldName == "SDK_INT")
            {
                return (FieldType)(object)SdkInt;
            }
            throw new InvalidOperationException(_className + "." + fieldName);
        }

        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
            if (className != "android.os.Build$VERSION")
            {
                throw new Exception("AndroidJavaClass is only supported on Android (" + className + ")");
            }
        }
    }

    public delegate void AndroidJavaRunnable();
}
