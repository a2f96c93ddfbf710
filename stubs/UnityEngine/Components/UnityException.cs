// Stand-in for UnityEngine.UnityException (the engine is not available here): the engine's exception type.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
    }
}
