// Stand-in for Unity's UnityEngine.Assertions: a failed assertion is logged as an assertion error (Unity's
// default), or thrown as AssertionException when raiseExceptions is set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public static partial class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string message, string userMessage)
        {
            var e = new AssertionException(message, userMessage);
            if (raiseExceptions) throw e;
            Debug.LogAssertion(e.Message);
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }

        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class
        {
            if (!(value is Object o ? o == null : value == null)) Fail("Value was not Null", message);
        }

        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            if (value is Object o ? o == null : value == null) Fail("Value was Null", message);
        }

    }

    public partial class AssertionException : Exception
    {
        readonly string m_UserMessage;

        public AssertionException(string message, string userMessage) : base(message)
        {
            m_UserMessage = userMessage;
        }

        public override string Message => m_UserMessage != null ? m_UserMessage + "\n" + base.Message : base.Message;
    }
}
