namespace Lorsalio
{
    /// <summary>
    /// Why a store payment failed, as the store plug-in reports it (a number, so the order is fixed).
    /// </summary>
    public enum PaymentErrorCode
    {
        Unknown,
        ClientInvalid,
        PaymentCancelled,
        PaymentInvalid,
        PaymentNotAllowed,
        InvalidReceipt,
        UnverifiedReceipt,
        HaveReachedSpendingLimit
    }
}
