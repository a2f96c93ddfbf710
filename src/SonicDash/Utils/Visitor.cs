using System.Collections.Generic;

namespace SonicDash.Utils
{
    /// <summary>
    /// Double dispatch on track objects: a handler is registered per visited type, and Visit
    /// calls the one registered for the element's type; unregistered types are ignored.
    /// </summary>
    public class Visitor
    {
        public delegate void VisitDelegate(Visitable element, Visitor visitor);

        private readonly Dictionary<System.Type, VisitDelegate> m_visitors = new Dictionary<System.Type, VisitDelegate>();

        /// <summary>
        /// A second registration for the same type replaces the first.
        /// </summary>
        public void AddVisitor(System.Type type, VisitDelegate visit)
        {
            m_visitors[type] = visit;
        }

        public void Visit<T>(T element) where T : Visitable
        {
            VisitDelegate visit;
            if (m_visitors.TryGetValue(typeof(T), out visit))
            {
                visit(element, this);
            }
        }
    }
}
