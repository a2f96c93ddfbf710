// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaException (the engine
// is not available here): this is a desktop player, and as in Unity off Android, constructing either
// throws AndroidJavaException, so the game's own non-Android fallbacks run.
using System;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) : this()
        {
            throw new AndroidJavaException("AndroidJavaObject is only available on Android (" + className + ")");
        }

        internal AndroidJavaObject() { }

        private static Exception Unavailable() { return new AndroidJavaException("Java is only available on Android"); }

        public void Call(string methodName, params object[] args) { throw Unavailable(); }
        public void CallStatic(string methodName, params object[] args) { throw Unavailable(); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { throw Unavailable(); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw new AndroidJavaException("AndroidJavaClass is only available on Android (" + className + ")");
        }
    }
}
