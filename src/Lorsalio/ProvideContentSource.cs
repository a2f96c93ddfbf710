namespace Lorsalio
{
    /// <summary>
    /// Why content is granted: bought (store or in-game currency) or given as a reward. The store
    /// plug-in reports it as a number, so the order is fixed.
    /// </summary>
    public enum ProvideContentSource
    {
        Purchase,
        Reward
    }
}
