namespace SonicDash.Utils
{
    /// <summary>
    /// A track object that a Visitor can dispatch on: Accept calls visitor.Visit with the
    /// object's own type.
    /// </summary>
    public interface Visitable
    {
        void Accept(Visitor visitor);
    }
}
