// Stand-in for Plugin.InAppBilling: a store whose catalogue and purchases start empty; only a test's own call adds to them. Unpaid purchases fail.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Refunded,
        Pending
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current => Store.Instance;
    }

    public static class InAppBillingImplementation
    {
        /// <summary>
        /// This is empty here, whereas the plugin passes the activity result on to its purchase
        /// flow.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data) { }
    }

    // The store: what a test puts in it, nothing else
    public class Store : IInAppBilling
    {
        internal static Store Instance = new Store();

        private readonly List<InAppBillingProduct> products = new List<InAppBillingProduct>();
        private readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

        public static void AddProduct(InAppBillingProduct product) => Instance.products.Add(product);

        public static void AddPurchase(InAppBillingPurchase purchase) => Instance.purchases.Add(purchase);

        internal static void Reset() => Instance = new Store();

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult<IEnumerable<InAppBillingProduct>>(products.Where(p => productIds.Contains(p.ProductId)).ToList());

        /// <summary>
        /// itemType is ignored and every added purchase comes back, whereas the plugin returns only
        /// purchases of the type asked for.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToList());

        // No payment can be made here
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload) => Task.FromResult<InAppBillingPurchase>(null);
    }
}
