// Stand-in for the platform's app store / billing service (in-app purchases). Not a real store: it never charges anyone.
using System.Collections.Generic;

namespace AppStoreStandIn
{
    /// <summary>
    /// Answers every purchase "unpaid" (failed). Only a test's own call to
    /// SetAnswerPaidForTests(true) makes it answer "paid", and then only for products the store
    /// was initialised with. Answers come at once, inside Purchase.
    /// </summary>
    public static class AppStore
    {
        static readonly List<string> products = new List<string>();
        static bool answerPaid;

        /// <summary>
        /// Registers the product ids the game sells.
        /// </summary>
        public static void Initialize(IEnumerable<string> productIds)
        {
            products.Clear();
            products.AddRange(productIds);
        }

        /// <summary>
        /// True when the purchase was paid.
        /// </summary>
        public static bool Purchase(string productId)
        {
            return answerPaid && products.Contains(productId);
        }

        /// <summary>
        /// For tests only: makes later purchases of registered products answer "paid" (true) or
        /// "unpaid" (false, the default).
        /// </summary>
        public static void SetAnswerPaidForTests(bool paid)
        {
            answerPaid = paid;
        }

        /// <summary>
        /// Back to the start state: no products, every purchase unpaid.
        /// </summary>
        public static void Reset()
        {
            products.Clear();
            answerPaid = false;
        }
    }
}
