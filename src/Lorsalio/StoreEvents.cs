/*
 * Holds string constants for store event names matching those AlleLorController raises through
 * HLEventDispatch, such as ProvideContent and PaymentFailed.
 */
using UnityEngine;

namespace Lorsalio
{
    public class StoreEvents
    {
        public const string ProvideContent = "ProvideContent";
        public const string PaymentFailed = "PaymentFailed";
        public const string ProductStateChanged = "ProductStateChanged";
        public const string PurchaseStarted = "PurchaseStarted";
        public const string RestorePurchasesComplete = "RestorePurchasesComplete";
        public const string RestorePurchasesFailed = "RestorePurchasesFailed";
    }
}
