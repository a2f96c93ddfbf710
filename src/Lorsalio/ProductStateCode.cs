namespace Lorsalio
{
    /// <summary>
    /// A store product's state as the store plug-in reports it: None when unknown, Done once its
    /// details have arrived.
    /// </summary>
    public enum ProductStateCode
    {
        None,
        Done
    }
}
