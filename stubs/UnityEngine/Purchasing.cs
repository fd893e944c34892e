// Stand-in for the engine's in-app purchasing (UnityEngine.Purchasing): the platform store takes no payment, so every
// purchase fails as unpaid; only a test's own call to Pay makes it pay and hand over a receipt.
using System;

namespace UnityEngine.Purchasing
{
    public static class StoreController
    {
        static bool paying;

        /// <summary>Makes the store take payments (true) or refuse them again (false).</summary>
        public static void Pay(bool pay) => paying = pay;

        /// <summary>The store lists no prices of its own: every product shows 0.</summary>
        public static decimal LocalizedPrice(string productId) => 0;

        /// <summary>A paid purchase hands over its receipt: the product bought and the store's order number.</summary>
        public static void InitiatePurchase(string productId, Action<string> onPurchased, Action onFailed)
        {
            if (!paying)
            {
                onFailed();
                return;
            }
            onPurchased("{\"productId\":\"" + productId + "\",\"orderId\":\"" + Guid.NewGuid() + "\"}");
        }
    }
}
