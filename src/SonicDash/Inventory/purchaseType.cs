namespace SonicDash.Inventory
{
    /// <summary>
    /// The kind of purchase a confirmation is shown for; Zero costs nothing and confirms at once.
    /// </summary>
    public enum purchaseType
    {
        Zero
    }
}
