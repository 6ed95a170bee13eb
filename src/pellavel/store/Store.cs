/*
 * Runs an in-game store: a validated catalogue of goods and packs, with operations to buy, sell,
 * give, take and upgrade them against an inventory held by an IStoreStorage. Store prices are
 * lists of item ids and amounts, so buying takes goods, such as a currency good, out of the same
 * storage, and selling puts them back. Init must run first: it sets the storage and the instance
 * factory and builds m_validItems, which every id lookup checks. Lifetime items are owned once and
 * can't be bought again, sold or taken. Each public action re-runs its matching Can check, and the
 * nested InAppPurchase base keeps its market state in static fields.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;


namespace pellavel.store
{
    /// <summary>
    /// Define store items
    /// </summary>
    public class Store
    {
        /// <summary>
        /// A second call returns at once, so the catalogue can't be rebuilt through it. The other
        /// methods use m_storage without checking m_initialized, so Init must come before them.
        /// </summary>
        public void Init(IStoreItems items, IStoreStorage storage, CreateInstanceDelegate createInstance, byte[] pp)
        {
            if (m_initialized)
                return;

            m_storage = storage;
            m_createInstance = createInstance;

            ValidateStoreItems(items);

            // cache array of valid items
            var iitems = new IItem[m_validItems.Values.Count];
            m_validItems.Values.CopyTo(iitems, 0);

            m_initialized = true;
        }


        public void ManualUpdate()
        {
        }


        /// <summary>
        /// can't sell such items
        /// </summary>
        public bool HasLivetimeItem(string id)
        {
            if (!IsValidID(id))
                return false;

            return m_storage.HasLifetime(id);
        }


        //--------------------------------------------------------------------------
        //-- BUY-BUY-BUY ---------------------------------------------------------
        //--------------------------------------------------------------------------

        /// <summary>
        /// Test can buy an item
        /// </summary>
        public bool CanBuyItem(string id)
        {
            if (!IsValidID(id))
                return false;

            if (m_storage.HasLifetime(id))
                return false;

            var item = GetStoreItem(id);
            if (item == null)
                return false;

            var good = item as IGood;
            if (good != null)
            {
                return Enough(good.price);
            }

            var pack = item as IPack;
            if (pack != null)
                return Enough(pack.price);

            return false;
        }

        /// <summary>
        /// Buy a non-upgradable item
        /// </summary>
        public bool BuyItem(string id)
        {
            if (!CanBuyItem(id))
                return false;

            var item = GetStoreItem(id);
            if (item == null)
                return false;

            var good = item as IGood;
            // Catalogue goods that are instances are refused here.
            if (good is IGoodInstance)
                return false;
            if (good != null)
            {
                if (!AddGood(good, 1))
                    return false;

                Spend(good.price);

                return true;
            }
            
            var pack = item as IPack;
            if (pack != null)
            {
                if (!AddPack(pack))
                    return false;

                Spend(pack.price);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Buy an upgradable item
        /// </summary>
        public bool BuyItem(string id, out string instanceID)
        {
            instanceID = "";

            if (!CanBuyItem(id))
                return false;

            var iug = GetStoreItem(id) as IUpgradableGood;
            if (iug == null)
                return false;

            if (!AddGoodInstance(iug, out instanceID))
                return false;

                Spend(iug.price);

            return true;
        }




        //--------------------------------------------------------------------------
        //-- SELL-SELL-SELL ------------------------------------------------------
        //--------------------------------------------------------------------------

        /// <summary>
        /// test can sell an item
        /// </summary>
        public bool CanSellItem(string id)
        {
            var good = GetStoreItem(id) as IGood;
            if (good == null)
                return false;

            return CanSellItem(id, 1, good.sellPrice);
        }

        /// <summary>
        /// test can sell an item
        /// </summary>
        public bool CanSellItem(string id, int amount, IStorePrice sellPrice)
        {
            if (!IsValidID(id))
                return false;

            if (sellPrice == null)
                return false;

            if (amount <= 0)
                return false;

            if (m_storage.HasLifetime(id))
                return false;

            return m_storage.GetGoodAmount(id) >= amount;
        }

        /// <summary>
        /// sell an item
        /// </summary>
        public bool SellItem(string id)
        {
            if (!CanSellItem(id))
                return false;

            var good = GetStoreItem(id) as IGood;
            // CanSellItem has already confirmed that one unit is stored before it is taken and the
            // sell price is paid out.
            m_storage.TakeGoods(id, 1);

            Add(good.sellPrice);

            return true;
        }

        /// <summary>
        /// sell an item
        /// </summary>
        public bool SellItem(string id, int amount, IStorePrice sellPrice)
        {
            if (!CanSellItem(id, amount, sellPrice))
                return false;

            m_storage.TakeGoods(id, amount);

            // Each sellPrice entry is multiplied by amount. For example, an entry of 5 of a
            // currency good with amount 3 adds 15.
            Add(sellPrice, amount);

            return true;
        }




        /// <summary>
        /// test can sell an item
        /// </summary>
        public bool CanSellItemInstance(string instanceID)
        {
            if (string.IsNullOrEmpty(instanceID))
                return false;

            var instance = m_storage.GetGoodInstance(instanceID);
            if (instance == null || instance.sellPrice == null)
                return false;

            if (m_storage.HasLifetime(instance.id))
                return false;

            return true;
        }

        /// <summary>
        /// test can sell an item
        /// </summary>
        public bool CanSellItemInstance(string instanceID, IStorePrice sellPrice)
        {
            if (string.IsNullOrEmpty(instanceID) || sellPrice == null)
                return false;

            var instance = m_storage.GetGoodInstance(instanceID);
            if (instance == null)
                return false;

            if (m_storage.HasLifetime(instance.id))
                return false;

            return true;
        }


        /// <summary>
        /// Sell an item
        /// </summary>
        public bool SellItemInstance(string instanceID)
        {
            if (!CanSellItemInstance(instanceID))
                return false;

            var instance = m_storage.GetGoodInstance(instanceID);

            // The payment is made before the instance is removed from storage.
            Add(instance.sellPrice);

            m_storage.TakeGoodInstance(instanceID);

            return true;
        }

        /// <summary>
        /// Sell an item
        /// </summary>
        public bool SellItemInstance(string instanceID, IStorePrice sellPrice)
        {
            if (!CanSellItemInstance(instanceID, sellPrice))
                return false;

            Add(sellPrice);

            m_storage.TakeGoodInstance(instanceID);

            return true;
        }




        //--------------------------------------------------------------------------
        //-- GIVE-GIVE-GIVE ------------------------------------------------------
        //--------------------------------------------------------------------------

        /// <summary>
        /// give an item for free
        /// </summary>
        public bool GiveItem(string id)
        {
            if (!IsValidID(id))
                return false;

            return AddItem(id, 1);
        }

        /// <summary>
        /// give an amount of an item
        /// </summary>
        public bool GiveItem(string id, int amount)
        {
            if (!IsValidID(id))
                return false;

            return AddItem(id, amount);
        }


        /// <summary>
        /// give item instance
        /// </summary>
        public bool GiveItemInstance(IGoodInstance gi)
        {
            return m_storage.AddGoodInstance(gi);
        }


        /// <summary>
        /// take an item
        /// </summary>
        public bool TakeGood(string id, int amount)
        {
            if (!IsValidID(id) || amount <= 0)
                return false;

            if (m_storage.HasLifetime(id))
                return false;

            return m_storage.TakeGoods(id, amount);
        }

        /// <summary>
        /// take an item instance
        /// </summary>
        public bool TakeGoodInstance(string instanceID)
        {
            var gi = GetGoodInstance(instanceID);
            if (gi == null)
                return false;

            if (m_storage.HasLifetime(gi.id))
                return false;

            return m_storage.TakeGoodInstance(instanceID);
        }




        //--------------------------------------------------------------------------
        //-- GETTERS ---------------------------------------------------------
        //--------------------------------------------------------------------------

        public int GetGoodAmount(string id)
        {
            return m_storage.GetGoodAmount(id);
        }

        private bool AddGood(IGood ig, int amount)
        {
            if (ig == null || amount <= 0)
                return false;

            // A lifetime good that is already owned is refused with an error before storage is
            // touched.
            if (ig.lifetime && m_storage.HasLifetime(ig.id))
            {
                Error("unable to add lifetime good " + ig.id + " because already own it");
                return false;
            }

            if (!m_storage.AddGoods(ig.id, amount))
                return false;

            // The lifetime flag is set only after storage has accepted the units.
            if (ig.lifetime)
                m_storage.SetLifetime(ig.id);

            return true;
        }



        /// <summary>
        /// get instance
        /// </summary>
        public IGoodInstance GetGoodInstance(string instanceID)
        {
            return m_storage.GetGoodInstance(instanceID);
        }


        /// <summary>
        /// Public form of the check that discards the found step.
        /// </summary>
        public bool CanUpgradeInstance(string instanceID, string parameterID)
        {
            int upgradeIndex;
            IUpgrade upgrade;

            return CanUpgradeInstance(instanceID, parameterID, out upgradeIndex, out upgrade);
        }


        /// <summary>
        /// Upgrades advance one step at a time. With a current index of 1 for the parameter, step 2
        /// is looked up. At the last step there is no next upgrade and the check fails. The found
        /// index and upgrade are handed out so that UpgradeInstance reuses them.
        /// </summary>
        private bool CanUpgradeInstance(string instanceID, string parameterID, out int upgradeIndex, out IUpgrade upgrade)
        {
            // default
            upgradeIndex = 0;
            upgrade = null;

            if (string.IsNullOrEmpty(instanceID) || string.IsNullOrEmpty(parameterID))
                return false;

            // Instances come from storage, so the cast succeeds only when the stored instance is
            // itself upgradable.
            var iug = GetGoodInstance(instanceID) as IUpgradableGood;
            if (iug == null)
                return false;

            var parameter = iug.GetParameter(parameterID);
            if (parameter == null)
                return false;

            var index = iug.GetUpgradeIndex(parameterID);

            upgradeIndex = index + 1;  // next upgrade
            upgrade = parameter.GetUpgrade(upgradeIndex);
            if (upgrade == null)
                return false;   // upgrade not found

            return Enough(upgrade.price);
        }




        /// <summary>
        /// The new index is set on the instance before the price is spent. If the instance refuses
        /// the index, nothing is paid.
        /// </summary>
        public bool UpgradeInstance(string instanceID, string parameterID)
        {
            int upgradeIndex;
            IUpgrade upgrade;
            if (!CanUpgradeInstance(instanceID, parameterID, out upgradeIndex, out upgrade))
                return false;

            var iug = GetGoodInstance(instanceID) as IUpgradableGood;
            if (!iug.SetUpgradeIndex(parameterID, upgradeIndex))
                return false;

            Spend(upgrade.price);

            return true;
        }


        //
        // private
        //
        private bool AddGoodInstance(IUpgradableGood iug, out string instanceID)
        {
            // default
            instanceID = "";

            if (iug == null)
                return false;

            if (iug.lifetime && m_storage.HasLifetime(iug.id))
            {
                Error("unable to add lifetime upgradable good " + iug.id + " because already own it");
                return false;
            }

            var newInstance = m_createInstance(iug.id) as IUpgradableGood;
            if (!m_storage.AddGoodInstance(newInstance))
                return false;

            if (iug.lifetime)
                m_storage.SetLifetime(iug.id);

            // The id comes from the newly built instance, not from the catalogue entry.
            instanceID = newInstance.instanceID;

            return true;
        }


        /// <summary>
        /// test id is valid
        /// </summary>
        private bool IsValidID(string id)
        {
            if (string.IsNullOrEmpty(id))
                return false;

            return m_validItems.ContainsKey(id);
        }


        //--------------------------------------------------------------------------
        public static string GetPriceString(IMarketPrice price)
        {
            if (price == null || !price.available)
                return "-";

            return price.price.ToString("f2") + price.currency;
        }

        /// <summary>
        /// Returns the good's or pack's price only when that price is also an IMarketPrice, and
        /// null otherwise.
        /// </summary>
        public static IMarketPrice GetMarketPrice(IItem item)
        {
            if (item == null)
                return null;

            var good = item as IGood;
            if (good != null)
                return good.price as IMarketPrice;

            var pack = item as IPack;
            if (pack != null)
                return pack.price as IMarketPrice;

            return null;
        }

        /// <summary>
        /// Like the static form, but looks the id up in the catalogue first, so unknown ids give
        /// null.
        /// </summary>
        public IMarketPrice GetMarketPrice(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            var good = GetStoreItem<IGood>(id);
            if (good != null)
                return good.price as IMarketPrice;

            var pack = GetStoreItem<IPack>(id);
            if (pack != null)
                return pack.price as IMarketPrice;

            return null;
        }



        //--------------------------------------------------------------------------
        private IItem GetMarketItem(string marketID)
        {
            if (string.IsNullOrEmpty(marketID))
                return null;

            foreach (var kv in m_validItems)
            {
                var item = kv.Value;
                var mp = GetMarketPrice(item);
                if (mp != null && mp.marketID == marketID)
                    return item;
            }

            return null;
        }
        

        //--------------------------------------------------------------------------
        private static bool IsLifetime(IItem item)
        {
            if (item == null)
                return false;

            var good = item as IGood;
            if (good != null)
                return good.lifetime;

            var pack = item as IPack;
            if (pack != null)
                return pack.lifetime;

            return false;
        }



        //--------------------------------------------------------------------------
        // GOLD
        //--------------------------------------------------------------------------
        private bool Enough(IPrice price)
        {
            var sp = price as IStorePrice;
            if (sp == null)
                return false;

            foreach (var ip in sp.prices)
            {
                if (GetGoodAmount(ip.itemID) < ip.amount)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks Enough again, so nothing is taken unless every entry is covered. Then each entry
        /// is removed from storage.
        /// </summary>
        private bool Spend(IPrice price)
        {
            // ASSUME: test before
            var sp = price as IStorePrice;
            if (sp == null)
                return false;

            if (!Enough(price))
                return false;

            foreach (var ip in sp.prices)
                m_storage.TakeGoods(ip.itemID, ip.amount);

            return true;
        }


        /// <summary>
        /// Each price entry is added amount times over. A price that is not an IStorePrice adds
        /// nothing and returns false.
        /// </summary>
        private bool Add(IPrice price, int amount = 1)
        {
            var sp = price as IStorePrice;
            if (sp == null)
                return false;

            foreach (var ip in sp.prices)
                AddItem(ip.itemID, ip.amount*amount);

            return true;
        }



        /// <summary>
        /// Upgradable goods are refused because they are added as instances. Packs add their
        /// contents once, whatever amount is.
        /// </summary>
        private bool AddItem(string id, int amount)
        {
            if (amount <= 0)
                return false;

            var item = GetStoreItem(id);
            if (item == null)
                return false;

            var good = item as IGood;
            if (good != null)
            {
                if (good is IUpgradableGood)
                    return false;
                return AddGood(good, amount);
            }

            var pack = item as IPack;
            if (pack != null)
                return AddPack(pack);       // NOTE: ignore amount for IPack!

            return false;
        }


        /// <summary>
        /// Catalogue-id form of AddGoodInstance.
        /// </summary>
        private bool AddItemInstance(string id, out string instanceID)
        {
            // default
            instanceID = "";

            var iug = GetStoreItem(id) as IUpgradableGood;
            if (iug == null)
                return false;

            return AddGoodInstance(iug, out instanceID);
        }


        //--------------------------------------------------------------------------
        private IItem GetStoreItem(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            IItem item;
            m_validItems.TryGetValue(id, out item);

            return item;
        }

        /// <summary>
        /// Also returns null when the catalogue entry is not a T.
        /// </summary>
        private T GetStoreItem<T>(string id) where T:class
        {
            if (string.IsNullOrEmpty(id))
                return null;

            IItem item;
            if (!m_validItems.TryGetValue(id, out item))
                return null;

            return item as T;
        }


        //--------------------------------------------------------------------------
        private void ValidateStoreItems(IStoreItems items)
        {
            // clear prev items
            m_validItems.Clear();

            //
            var ids = new Dictionary<string, bool>();
            // Records every id the first time it is seen, whether or not the item is kept
            // afterwards.
            Func<string, bool> registerID = (string id) =>
            {
                if (ids.ContainsKey(id))
                {
                    Error("duplicate id=" + id);
                    return false;
                }

                ids.Add(id, true);

                return true;
            };

            //
            // add goods
            //
            foreach (var good in items.goods)
            {
                if (!registerID(good.id))
                    continue;

                // check upgradable item
                var iug = good as IUpgradableGood;
                if (iug != null)
                {
                    var parameters = new List<string>();

                    bool skip = false;
                    foreach (var p in iug.parameters)
                    {
                        if (parameters.Contains(p.parameterID))
                        {
                            skip = true;
                            break;
                        }
                        parameters.Add(p.parameterID);
                    }

                    if (skip)
                        continue;
                }

                // add
                m_validItems.Add(good.id, good);
            }

            //
            // add packs
            //
            foreach (var pack in items.packs)
            {
                if (!registerID(pack.id))
                    continue;

                var skip = false;

                // check all items
                foreach (var ip in pack.itemPacks)
                {
                    if (!m_validItems.ContainsKey(ip.item.id))
                    {
                        skip = true;
                        break;
                    }
                }

                // add
                if(!skip)
                    m_validItems.Add(pack.id, pack);
            }
        }

        /// <summary>
        /// Prefixes every store error so that log lines show their source.
        /// </summary>
        private void Error(string error)
        {
            LOG.Error("Store: " + error);
        }



        /// <summary>
        /// Entries with zero or negative amounts and nested packs are skipped, and each other entry
        /// goes through AddItem. The method returns true for any non-null pack. The pack's own
        /// lifetime flag is set once.
        /// </summary>
        private bool AddPack(IPack pack)
        {
            if (pack == null)
                return false;

            foreach (var iip in pack.itemPacks)
            {
                if(iip.amount <= 0)
                    continue;

                if (iip.item is IPack)
                    continue;

                AddItem(iip.item.id, iip.amount);
            }

            if (pack.lifetime && !m_storage.HasLifetime(pack.id))
                m_storage.SetLifetime(pack.id);

            return true;
        }


        // prepared store items
        private Dictionary<string, IItem> m_validItems = new Dictionary<string, IItem>();



        //
        // external world
        //
        public delegate IInstance CreateInstanceDelegate(string id);

        /// <summary>
        /// Called by AddGoodInstance to build each new upgradable instance from a catalogue id.
        /// </summary>
        private CreateInstanceDelegate m_createInstance;
        private IStoreStorage m_storage;

        private bool m_initialized = false;

        private const string INVALID_INSTANCE_ID = "";



        //
        // nested classes
        //
        internal class InAppPurchase
        {
            public class Transaction
            {
                /// <summary>
                /// The named states after None run from 1 to 5. The validation states use
                /// separately numbered values.
                /// </summary>
                public enum State
                {
                    None = 0,
                    Processing,         // The transaction is being processed. Displays no modal dialog box.
                    Complete,           // The transaction is complete. Displays no modal dialog box.
                    Restored,
                    Failed,             // There was an error processing the transaction. This triggers a dialog box display.
                    Cancelled,          // The user canceled the transaction. This triggers a dialog box display.
                    
                    Complete_WaitValidation = 10010,
                    Complete_ValidationFailed =  10011,
                    Restored_WaitValidation = 10020,
                    Restored_ValidationFailed = 10021,
                }

                public State state;
                public int errorCode;
                public string transactionID = "none";
                public string productID = "none";
                public string errorDescriptionLocalized = "";
            }




            /// <summary>
            /// All state here is static, so every InAppPurchase object and subclass shares it.
            /// </summary>
            protected static bool m_productsRequested = false;
            protected static bool m_hasProductList = false;

            protected static bool m_onBuyProduct = false;

            protected static bool m_onRestoringProducts = false;
            protected static int m_productsRestorErrorCode = 0;
            
            protected static double m_productRequestTime = 0;

            protected static List<IItem> m_marketItems = new List<IItem>();
            protected static Queue<Transaction> m_updatedTransactions = new Queue<Transaction>();

            protected static List<string> m_buyingProducts = new List<string>();

            protected static bool m_initialized = false;


            protected static byte[] m_pp;

            



            /// <summary>
            /// The base reports purchases as unavailable, and its request, buy and restore methods
            /// do nothing. Subclasses override them.
            /// </summary>
            public virtual bool isInAppPurchaseAvailable { get { return false; } }

            public bool hasProductList { get { return m_hasProductList; } }
            public bool onWaitForProductList { get { return m_productsRequested; } }

            /// <summary>
            /// Time since m_productRequestTime, in GameTime.realTime units, while a request is
            /// pending or a list exists, and 0 otherwise.
            /// </summary>
            public double timeSinceProductRequest { get { return (m_productsRequested || m_hasProductList) ? (float)(GameTime.realTime - m_productRequestTime) : 0; } }

            public bool onBuyProduct { get { return m_onBuyProduct; } }
            public bool onBuyingProducts { get { return m_buyingProducts.Count > 0; } }

            public bool onRestoringProducts { get { return m_onRestoringProducts; } }
            public int productsRestorErrorCode { get { return m_productsRestorErrorCode; } }



            
            /// <summary>
            /// Keeps only items that have a market price, so goods priced in other goods are left
            /// out. Null items or pp leave the object uninitialised and the market list unchanged.
            /// </summary>
            public virtual void Init(IItem[] items, byte[] pp)
            {
                if (items == null || pp == null)
                    return;

                m_pp = pp;
                m_marketItems.Clear();

                // create list market items
                foreach (var item in items)
                {
                    if (Store.GetMarketPrice(item) == null)
                        continue;

                    m_marketItems.Add(item);
                }

                m_initialized = true;
            }




            public virtual void ManualUpdate() 
            {}

            /// <summary>
            /// Transactions come out in the order they were queued. Returns null when the queue is
            /// empty.
            /// </summary>
            public Transaction PopTransaction()
            {
                if (m_updatedTransactions.Count == 0)
                    return null;

                return m_updatedTransactions.Dequeue();
            }



            public virtual void RequestProducts() 
            {}
            public virtual bool BuyProduct(IItem item) { return false; }

            public virtual bool RestorePurchases() { return false; }
            public virtual void FinishTransaction(string transactionID) {}

            
            /// <summary>
            /// Searches only queued transactions, so one that has been popped is no longer found.
            /// </summary>
            protected Transaction GetTransaction(string transactionID)
            {
                foreach (var t in m_updatedTransactions)
                {
                    if (t.transactionID == transactionID)
                        return t;
                }

                return null;
            }

            /// <summary>
            /// Builds "win_", the product id and "_", then the UTC year, month, day, hour, minute
            /// and second joined by underscores without zero padding (month 3 gives "3"), then "_"
            /// and the tick count.
            /// </summary>
            protected string GenerateOrderID(string productID)
            {
                var orderID = "win_";
                orderID += productID;
                orderID += "_";
                var dt = DateTime.UtcNow;
                orderID += dt.Year + "_" + dt.Month + "_" + dt.Day + "_" + dt.Hour + "_" + dt.Minute + "_" + dt.Second;
                orderID += "_";
                orderID += dt.Ticks;

                return orderID;
            }
        }
        
    }
    




    namespace helpers
    {
        public class ItemPrice : IItemPrice
        {
            public ItemPrice(string itemID, int amount)
            {
                this.itemID = itemID;
                this.amount = amount;
            }
            
            public string itemID { get; private set; }
            public int amount { get; private set; }

            /// <summary>
            /// Zero and negative amounts are ignored, so the amount never decreases through this
            /// method.
            /// </summary>
            public void Add(int amount)
            {
                if (amount <= 0)
                    return;

                this.amount += amount;
            }
        }

        /// <summary>
        /// Only _USDCents is serialized. The price, currency, price string, market id and
        /// availability are set at runtime. The price starts unavailable, so GetPriceString shows
        /// "-" until SetAvailable(true) is called.
        /// </summary>
        [System.Serializable]
        public class MarketPrice : IMarketPrice, IPrice
        {
            [SerializeField]
            private int _USDCents;

            private bool m_available;
            private float m_price;
            private string m_currency = "";
            private string m_priceString = "";
            private string m_marketID = "";



            public bool available { get { return m_available; } }
            public string marketID { get { return m_marketID; } }

            public int usdCents { get { return _USDCents; } }

            public float price { get { return m_price; } }
            public string currency { get { return m_currency; } }
            public string priceString { get { return m_priceString; } }

            /// <summary>
            /// Null or empty currency and price strings are stored as empty strings.
            /// </summary>
            public void Set(float _price, string _currency, string _priceString)
            {
                m_price = _price;
                m_currency = string.IsNullOrEmpty(_currency) ? "" : _currency;
                m_priceString = string.IsNullOrEmpty(_priceString) ? "" : _priceString;
            }

            public void SetAvailable(bool available)
            {
                m_available = available;
            }

            public void SetMarketID(string id)
            {
                m_marketID = id;
            }
        }


        public class Item : IItem
        {
            public Item(string _id, string _title, string _description)
            {
                Set(_id, _title, _description);
            }

            public void Set(string _id, string _title, string _description)
            {
                m_id = _id;
                m_title = _title;
                m_description = _description;
            }

            public string id { get { return m_id; } }
            public string title { get { return m_title; } }
            public string description { get { return m_description; } }


            private string m_id;
            private string m_title;
            private string m_description;
        }


        public class UpgradeParameter<Upgrade> : IUpgradeParameter where Upgrade:IUpgrade
        {
            protected List<Upgrade> m_upgrades = new List<Upgrade>();
            private string m_parameterID;

            public UpgradeParameter(string parameterID)
            {
                m_parameterID = parameterID;
            }
            public UpgradeParameter(string parameterID, params Upgrade[] upgrades)
            {
                m_parameterID = parameterID;
                m_upgrades.AddRange(upgrades);
            }

            public string parameterID { get { return m_parameterID; } }
            public int upgradeCount { get { return m_upgrades.Count; } }
            /// <summary>
            /// Builds a new array on every read, so changes to it don't reach m_upgrades.
            /// </summary>
            public IUpgrade[] upgrades
            {
                get
                {
                    return m_upgrades.Select(u => (IUpgrade)u).ToArray();
                }
            }


            IUpgrade IUpgradeParameter.GetUpgrade(int upgradeIndex)
            {
                return GetUpgrade(upgradeIndex);
            }

            /// <summary>
            /// Out-of-range indexes give default(Upgrade), which is null for class upgrades.
            /// CanUpgradeInstance stops at that null.
            /// </summary>
            public Upgrade GetUpgrade(int index)
            {
                if (index < 0 || index >= m_upgrades.Count)
                    return default(Upgrade);

                return m_upgrades[index];
            }
        }

        /// <summary>
        /// price stays null unless a subclass sets m_price, and Enough then treats the upgrade as
        /// unaffordable.
        /// </summary>
        public class Upgrade : IUpgrade
        {
            public IPrice price { get { return m_price; } }

            protected IStorePrice m_price;
        }


        public class StoreItems : IStoreItems
        {
            public IGood[] goods { get { return m_goods; } }
            public IPack[] packs { get { return m_packs; } }

            /// <summary>
            /// Set stores the arrays as given, null included.
            /// </summary>
            public void Set(IGood[] _goods, IPack[] _packs)
            {
                m_goods = _goods;
                m_packs = _packs;
            }

            /// <summary>
            /// Empty arrays by default, so ValidateStoreItems finds nothing to add if Set is never
            /// called.
            /// </summary>
            private IGood[] m_goods = new IGood[0];
            private IPack[] m_packs = new IPack[0];
        }
    }
}
