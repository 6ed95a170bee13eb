using System.Collections.Generic;
using System.Linq;
using pellavel.stat;
using pellavel.store;
using pellavel.store.helpers;

namespace Tests.Library
{
	// Callers' side of Store and StatSystem: items, storage and trackers handed in.
	class Price : IStorePrice
	{
		/// <summary>
		/// Each (id, amount) pair becomes one ItemPrice; no pairs give an empty price.
		/// </summary>
		public Price( params (string id, int amount)[] p ) { prices = p.Select( x => (IItemPrice)new ItemPrice( x.id, x.amount ) ).ToArray(); }
		public IItemPrice[] prices { get; }
	}

	class Good : IGood
	{
		/// <summary>
		/// A missing price becomes an empty Price, while a missing sell price stays null.
		/// </summary>
		public Good( string id, IPrice price = null, IStorePrice sell = null, bool lifetime = false ) { this.id = id; this.price = price ?? new Price(); sellPrice = sell; this.lifetime = lifetime; }
		public string id { get; }
		public IPrice price { get; }
		public IStorePrice sellPrice { get; }
		public bool lifetime { get; }
	}

	class Up : Upgrade
	{
		/// <summary>
		/// Sets the price kept by the Upgrade base.
		/// </summary>
		public Up( IStorePrice p ) { m_price = p; }
	}

	class UGood : Good, IUpgradableGood
	{
		public UGood( string id, IPrice price, string instanceID, params IUpgradeParameter[] ps ) : base( id, price ) { this.instanceID = instanceID; parameters = ps; }
		public string instanceID { get; }
		public IUpgradeParameter[] parameters { get; }
		public Dictionary<string, int> index = new Dictionary<string, int>();
		public IUpgradeParameter GetParameter( string p ) { return parameters.FirstOrDefault( x => x.parameterID == p ); }
		/// <summary>
		/// A parameter never set reads as index 0.
		/// </summary>
		public int GetUpgradeIndex( string p ) { return index.TryGetValue( p, out var i ) ? i : 0; }
		/// <summary>
		/// Always succeeds and overwrites any earlier index.
		/// </summary>
		public bool SetUpgradeIndex( string p, int i ) { index[ p ] = i; return true; }
	}

	class Entry : IItemPack
	{
		public Entry( IItem item, int amount ) { this.item = item; this.amount = amount; }
		public IItem item { get; }
		public int amount { get; }
	}

	class Pack : IPack
	{
		public Pack( string id, IPrice price, params IItemPack[] items ) { this.id = id; this.price = price; itemPacks = items; }
		public string id { get; }
		public IPrice price { get; }
		public bool lifetime { get; set; }
		public IItemPack[] itemPacks { get; }
	}

	class Storage : IStoreStorage
	{
		public Dictionary<string, int> goods = new Dictionary<string, int>();
		public HashSet<string> lifetimes = new HashSet<string>();
		public Dictionary<string, IGoodInstance> instances = new Dictionary<string, IGoodInstance>();
		public bool HasLifetime( string id ) { return lifetimes.Contains( id ); }
		public void SetLifetime( string id ) { lifetimes.Add( id ); }
		public int GetGoodAmount( string id ) { return goods.TryGetValue( id, out var n ) ? n : 0; }
		/// <summary>
		/// Adding never fails; amounts add up, and a new id starts from 0.
		/// </summary>
		public bool AddGoods( string id, int amount ) { goods[ id ] = GetGoodAmount( id ) + amount; return true; }
		public bool TakeGoods( string id, int amount )
		{
			// Taking more than is held fails and leaves the amount unchanged; taking everything
			// leaves the id at 0.
			if ( GetGoodAmount( id ) < amount ) return false;
			goods[ id ] -= amount;
			return true;
		}
		public IGoodInstance GetGoodInstance( string instanceID ) { return instances.TryGetValue( instanceID, out var gi ) ? gi : null; }
		/// <summary>
		/// Fails for null and for an instance ID already stored, since TryAdd keeps the first.
		/// </summary>
		public bool AddGoodInstance( IGoodInstance gi ) { return gi != null && instances.TryAdd( gi.instanceID, gi ); }
		public bool TakeGoodInstance( string instanceID ) { return instances.Remove( instanceID ); }
	}

	class Tracker : IStatisticsSystem
	{
		public List<(string name, EventPropertyCollection props)> events = new List<(string, EventPropertyCollection)>();
		public void OnPause( bool pause ) { }
		public void OnQuit() { }
		/// <summary>
		/// Events are kept in send order; pause and quit are ignored.
		/// </summary>
		public void SendEvent( string eventName, EventPropertyCollection collection ) { events.Add( (eventName, collection) ); }
	}
}
