using UnityEngine;

namespace SonicDash.UI.Converters
{
    /// <summary>
    /// Base component that calculates an output value whenever it is read.
    /// </summary>
    public abstract class ValueConverter<T> : MonoBehaviour
    {
        T m_output = default(T);

        /// <summary>
        /// Every read recalculates; the setter deliberately ignores writes so bindings can treat
        /// this as a settable property.
        /// </summary>
        public T Output                                                 { get { m_output = Calculate(); return m_output; } set{} }

        public abstract T Calculate();
    }
}
