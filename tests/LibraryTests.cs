/*
 * Unit tests for the pellavel library: JSON reading and writing, Zip compression, MD5, array and
 * path helpers, the store, null checks on Unity objects, and the stat system. Each test builds its
 * inputs inline and checks both the normal results and how bad input is refused. Store tests share
 * MakeStore, which wires one item set and one Storage into a Store, so their gold counts follow
 * from those prices. The Unity-bound tests sit in the Unity collection because StatSystem is
 * static and shared.
 */
using System.Linq;
using pellavel;
using pellavel.crypto;
using pellavel.extension;
using pellavel.stat;
using pellavel.store;
using pellavel.store.helpers;
using Xunit;
using PArray = pellavel.utils.Array;
using PPath = pellavel.utils.Path;

namespace Tests.Library
{
	public class LibraryTests
	{
		[Fact]
		public void Json_ParseAndTypedReads()
		{
			// The text covers each value type: 12345678901 is past the int range and is read with
			// GetLong, and the array mixes a number, a string and an object.
			var d = JsonData.ParseJson( "{\"n\":3,\"big\":12345678901,\"f\":2.5,\"b\":true,\"s\":\"hi\",\"o\":{\"k\":\"v\"},\"a\":[1,\"two\",{\"x\":4}]}" );
			Assert.True( d && d.isObject );
			Assert.True( d.GetInt( "n", out var n ) && n == 3 );
			Assert.True( d.GetLong( "big", out var big ) && big == 12345678901 );
			Assert.True( d.GetDouble( "f", out var f ) && f == 2.5 );
			Assert.True( d.GetBool( "b", out var b ) && b );
			Assert.True( d.GetString( "s", out var s ) && s == "hi" );
			Assert.True( d.GetObject( "o", out var o ) && o.GetString( "k", out var k ) && k == "v" );
			Assert.True( d.GetArray( "a", out var a ) && a.isArray );
			// GetArrayElement yields an element wrapper: a string comes out through
			// GetValue_String and an object through GetData().
			Assert.True( a.GetArrayElement( 1, out var two ) && two.GetValue_String( out var t ) && t == "two" );
			Assert.True( a.GetArrayElement( 2, out var e ) && e.GetData().GetInt( "x", out var x ) && x == 4 );
			// Enumerating an object yields pair wrappers, read with GetPairKey and
			// GetPairValue_String.
			var pairs = o.GetObjectEmumerator().ToList();
			Assert.True( pairs[ 0 ].GetPairKey( out var key ) && key == "k" && pairs[ 0 ].GetPairValue_String( out var pv ) && pv == "v" );
			Assert.Equal( 3, a.GetArrayEmumerator().Count() );
		}

		[Fact]
		public void Json_TypeChecksMissingFieldsAndBadText()
		{
			var d = JsonData.ParseJson( "{\"n\":3,\"f\":2.5,\"s\":\"x\",\"o\":{}}" );
			// Typed reads are strict: 2.5 is not an int and 3 is not a double, so each mismatch
			// returns false instead of converting.
			Assert.False( d.GetInt( "f", out _ ) );
			Assert.False( d.GetDouble( "n", out _ ) );
			Assert.False( d.GetString( "n", out _ ) );
			Assert.False( d.GetBool( "s", out _ ) );
			Assert.False( d.GetObject( "n", out _ ) || d.GetArray( "o", out _ ) );
			// A missing key returns false and leaves the out value at 0.
			Assert.False( d.GetInt( "missing", out var m ) );
			Assert.Equal( 0, m );
			// Object-only and array-only access on the wrong kind fails: GetData on a number gives
			// null, GetArrayElement on an object gives false and its array enumerator is null.
			Assert.Null( d.GetData( "n" ) );
			Assert.False( d.GetArrayElement( 0, out _ ) );
			Assert.Null( d.GetArrayEmumerator() );
			// Index 1 of a one-element array is out of range.
			Assert.False( JsonData.ParseJson( "[1]" ).GetArrayElement( 1, out _ ) );
			// Truncated text, a bare scalar at top level and empty text all give null instead of
			// throwing.
			Assert.Null( JsonData.ParseJson( "{\"a\":" ) );
			Assert.Null( JsonData.ParseJson( "5" ) );
			Assert.Null( JsonData.ParseJson( "" ) );
		}

		[Fact]
		public void JsonWriter_NestedCommasAndEscapes()
		{
			// The writer puts in the commas between pairs and elements; callers only open and
			// close scopes.
			var w = new JsonWriter();
			w.BeginObject();
			w.WritePair_String( "name", "say \"hi\" \\o/" );
			w.WritePair_Object( "pos" );
			w.WritePair_Int( "x", 1 );
			w.WritePair_Long( "y", 2 );
			w.EndObject();
			w.WritePair_Array( "list" );
			w.WriteElement_Int( 1 );
			w.WriteElement_Object();
			w.WritePair_Bool( "ok", true );
			w.EndObject();
			w.WriteElement_String( "s" );
			// While the array and the outer object are still open, GetJSON returns an empty
			// string, not partial text.
			Assert.Equal( "", w.GetJSON() );
			w.EndArray();
			// This overload of WritePair_Object inserts its second argument as raw JSON, so [1,2]
			// appears unquoted.
			w.WritePair_Object( "raw", "[1,2]" );
			w.EndObject();
			var json = w.GetJSON();
			Assert.Equal( "{\"name\":\"say \\\"hi\\\" \\\\o/\",\"pos\":{\"x\":1,\"y\":2},\"list\":[1,{\"ok\":true},\"s\"],\"raw\":[1,2]}", json );
			// Parsing the output undoes the escaping of quotes and backslashes.
			Assert.True( JsonData.ParseJson( json ).GetString( "name", out var name ) && name == "say \"hi\" \\o/" );
		}

		[Fact]
		public void Zip_RoundTripsAndRefusesCorruptInput()
		{
			// Seeded random bytes barely compress, so the in-place buffers are larger than the
			// input and 100 bytes is too small.
			var data = new byte[ 300000 ];
			new System.Random( 1 ).NextBytes( data );
			Assert.True( Zip.Compress( data, out var packed ) );
			Assert.Equal( data, Zip.Decompress( packed ) );

			var buf = new byte[ 400000 ];
			Assert.True( Zip.CompressInplace( data, buf, out var size ) );
			var out1 = new byte[ 400000 ];
			// Only the first size bytes of buf hold compressed data, so that prefix is cloned
			// before decompressing; n is the decompressed length.
			Assert.True( Zip.DecompressInplace( PArray.Clone( buf, 0, size ), out1, out var n ) );
			Assert.Equal( data, PArray.Clone( out1, 0, n ) );

			Assert.False( Zip.CompressInplace( data, new byte[ 100 ], out _ ) );
			var junk = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
			// Bytes that are not compressed data give null or false, not an exception.
			Assert.Null( Zip.Decompress( junk ) );
			Assert.False( Zip.DecompressInplace( junk, out1, out _ ) );
		}

		[Fact]
		public void MD5_HexAndBase64()
		{
			// The non-ASCII case fixes the expected digest of text beyond ASCII, and empty input
			// yields null instead of a digest.
			Assert.Equal( "900150983cd24fb0d6963f7d28e17f72", MD5.Compute_Hex( "abc" ) );
			Assert.Equal( "kAFQmDzST7DWlj99KOF/cg==", MD5.Compute_Base64( "abc" ) );
			Assert.Equal( "jhhDAzoPbuUuL2GKqOu+9A==", MD5.Compute_Base64( "pässword" ) );
			Assert.Null( MD5.Compute_Hex( "" ) );
		}

		[Fact]
		public void Array_Helpers()
		{
			var bytes = new byte[ 8 ];
			// ToBytes writes ints big-endian and returns the byte count: 0x01020304 becomes
			// 1,2,3,4 and -2 becomes ff ff ff fe.
			Assert.Equal( 8, PArray.ToBytes( new[] { 0x01020304, -2 }, bytes ) );
			Assert.Equal( new byte[] { 1, 2, 3, 4, 0xff, 0xff, 0xff, 0xfe }, bytes );
			var ints = new int[ 3 ];
			// Reads two ints from offset 0 into ints starting at index 1, so ints[0] stays 0.
			PArray.FromBytes( bytes, 0, ints, 1, 2 );
			Assert.Equal( new[] { 0, 0x01020304, -2 }, ints );
			// The float overwrites bytes 4 to 7 and is read back big-endian from offset 4.
			PArray.ToBytes( new[] { 1.5f }, bytes, 4 );
			Assert.Equal( 1.5f, PArray.FromBigEndian_Float( bytes, 4 ) );
			// ArraysEqual depends on order, unlike Compare below.
			Assert.True( PArray.ArraysEqual( new[] { 1, 2 }, new[] { 1, 2 } ) && !PArray.ArraysEqual( new[] { 1, 2 }, new[] { 2, 1 } ) );
			Assert.Equal( new[] { 0, 1, 2, 3 }, PArray.AddToEnd( PArray.AddToBegin( new[] { 1, 2 }, 0 ), 3 ) );
			// Remove drops every occurrence of the value, both 2s here.
			Assert.Equal( new[] { 1, 3 }, PArray.Remove( new[] { 1, 2, 3, 2 }, 2 ) );
			Assert.Equal( new byte[] { 2, 3 }, PArray.Clone( new byte[] { 1, 2, 3 }, 1, 2 ) );
			var key = new byte[] { 7, 9 };
			// Xor with the same two-byte key applied twice returns the original eight bytes.
			Assert.Equal( bytes, PArray.Xor( PArray.Xor( bytes, key ), key ) );
			Assert.Equal( new[] { "a" }, PArray.GetNonNull( new[] { null, "a" } ) );
			// GetElement returns null for an index past the end.
			Assert.Null( PArray.GetElement( new[] { "a" }, 1 ) );
		}

		[Fact]
		public void Array_CompareCountsDuplicatesAndNulls()
		{
			// Compare treats arrays as multisets: {1,1,2} and {1,2,2} hold the same values in
			// different counts, so they differ, and null counts as an element.
			Assert.True( PArray.Compare( new[] { 1, 2, 2 }, new[] { 2, 1, 2 } ) );
			Assert.False( PArray.Compare( new[] { 1, 1, 2 }, new[] { 1, 2, 2 } ) );
			Assert.True( PArray.Compare( new[] { "a", null }, new[] { null, "a" } ) );
			Assert.True( PArray.Contain( new[] { null, "a" }, "a" ) );
		}

		[Fact]
		public void Path_JoinsAndStripsExtension()
		{
			// MakePath adds the separator only when the first part lacks it, and an empty first
			// part yields the second unchanged.
			Assert.Equal( "a/b", PPath.MakePath( "a", "b", '/' ) );
			Assert.Equal( "a/b", PPath.MakePath( "a/", "b", '/' ) );
			Assert.Equal( "b", PPath.MakePath( "", "b", '/' ) );
			// Only the last extension of the file name is removed; the dot in the directory name
			// is kept, and a name with no extension comes back whole.
			Assert.Equal( "dir.v/file", PPath.GetFullFileNameWithoutExtension( "dir.v/file.txt" ) );
			Assert.Equal( "dir.v/file", PPath.GetFullFileNameWithoutExtension( "dir.v/file" ) );
			Assert.Equal( "a.b", PPath.GetFullFileNameWithoutExtension( "a.b.c" ) );
		}

		// gold is the currency; sword sells back for 4; crown is lifetime; bow is upgradable
		// (power: base, 5, 7 gold); a second "sword" and a pack of an unknown item are invalid.
		static Store MakeStore( out Storage storage )
		{
			var gold = new Good( "gold" );
			var sword = new Good( "sword", new Price( ("gold", 10) ), new Price( ("gold", 4) ) );
			var crown = new Good( "crown", new Price( ("gold", 5) ), new Price( ("gold", 1) ), true );
			// Level index 0 has an empty price and is where an instance starts; reaching index 1
			// costs 5 gold and index 2 costs 7.
			var power = new UpgradeParameter<Up>( "power", new Up( new Price() ), new Up( new Price( ("gold", 5) ) ), new Up( new Price( ("gold", 7) ) ) );
			var bow = new UGood( "bow", new Price( ("gold", 3) ), "", power );
			var items = new StoreItems();
			items.Set( new IGood[] { gold, sword, crown, bow, new Good( "sword", new Price( ("gold", 1) ) ) },
				new IPack[] { new Pack( "starter", new Price( ("gold", 3) ), new Entry( sword, 2 ), new Entry( gold, 5 ) ),
					new Pack( "broken", new Price(), new Entry( new Good( "ghost" ), 1 ) ) } );
			var store = new Store();
			storage = new Storage();
			int n = 0;
			// The factory makes each bought upgradable instance and numbers ids per store, so the
			// first bow bought becomes bow#1.
			store.Init( items, storage, id => new UGood( id, null, id + "#" + ++n, power ), null );
			return store;
		}

		[Fact]
		public void Store_BuySellGiveTakeUpgrade()
		{
			var store = MakeStore( out var st );
			// Gold trace: 30, minus 10 for the sword is 20; selling it back adds 4 for 24; the
			// starter pack costs 3 and gives 5 gold and 2 swords, so 26.
			Assert.True( store.GiveItem( "gold", 30 ) );
			Assert.True( store.BuyItem( "sword" ) );
			Assert.Equal( (20, 1), (st.GetGoodAmount( "gold" ), st.GetGoodAmount( "sword" )) );
			Assert.True( store.SellItem( "sword" ) );
			Assert.True( store.BuyItem( "starter" ) );
			Assert.Equal( (26, 2), (st.GetGoodAmount( "gold" ), st.GetGoodAmount( "sword" )) );
			// The given price is per item: 2 swords at 3 gold add 6, taking gold from 26 to 32.
			Assert.True( store.SellItem( "sword", 2, new Price( ("gold", 3) ) ) );
			Assert.Equal( 32, st.GetGoodAmount( "gold" ) );
			Assert.True( store.BuyItem( "bow", out var id ) );
			Assert.Equal( "bow#1", id );
			// The bow cost 3 (32 to 29) and this first upgrade costs 5 (to 24), so taking 4 leaves
			// 20; selling the instance for 2 then removes it and gives 22.
			Assert.True( store.UpgradeInstance( id, "power" ) );
			Assert.Equal( 1, ( (UGood)store.GetGoodInstance( id ) ).GetUpgradeIndex( "power" ) );
			Assert.True( store.TakeGood( "gold", 4 ) );
			Assert.Equal( 20, store.GetGoodAmount( "gold" ) );
			Assert.True( store.SellItemInstance( id, new Price( ("gold", 2) ) ) );
			Assert.Null( store.GetGoodInstance( id ) );
			Assert.Equal( 22, st.GetGoodAmount( "gold" ) );
		}

		[Fact]
		public void Store_RefusesLifetimeRepeatsBadPacksOverselingAndLastUpgrade()
		{
			var store = MakeStore( out var st );
			store.GiveItem( "gold", 10 );
			Assert.True( store.BuyItem( "sword" ) );
			Assert.Equal( 0, st.GetGoodAmount( "gold" ) );	// the first "sword" was kept at Init

			store.GiveItem( "gold", 30 );
			// The crown costs 5, taking gold from 30 to 25; as a lifetime item it can then be
			// neither bought, given, sold nor taken again.
			Assert.True( store.BuyItem( "crown" ) );
			Assert.False( store.CanBuyItem( "crown" ) || store.BuyItem( "crown" ) || store.GiveItem( "crown" ) );
			Assert.False( store.SellItem( "crown" ) || store.TakeGood( "crown", 1 ) );
			Assert.True( store.HasLivetimeItem( "crown" ) );
			Assert.Equal( (25, 1), (st.GetGoodAmount( "gold" ), st.GetGoodAmount( "crown" )) );

			// A pack holding a good the store doesn't know is refused, and so is that good on its
			// own.
			Assert.False( store.CanBuyItem( "broken" ) || store.GiveItem( "broken" ) || store.GiveItem( "ghost" ) );

			// With only one sword owned, selling or taking two is refused as a whole and nothing
			// changes.
			Assert.False( store.SellItem( "sword", 2, new Price( ("gold", 1) ) ) || store.TakeGood( "sword", 2 ) );
			Assert.Equal( (25, 1), (st.GetGoodAmount( "gold" ), st.GetGoodAmount( "sword" )) );

			Assert.True( store.BuyItem( "bow", out var id ) );
			// From 25, the bow costs 3 and the two upgrades 5 and 7, leaving 10; a third upgrade
			// is refused because no level follows, and it costs nothing.
			Assert.True( store.UpgradeInstance( id, "power" ) && store.UpgradeInstance( id, "power" ) );
			Assert.Equal( 10, st.GetGoodAmount( "gold" ) );
			Assert.False( store.CanUpgradeInstance( id, "power" ) || store.UpgradeInstance( id, "power" ) );
			// An unknown parameter or a null instance id is refused.
			Assert.False( store.CanUpgradeInstance( id, "speed" ) || store.CanUpgradeInstance( null, "power" ) );
			Assert.Equal( 10, st.GetGoodAmount( "gold" ) );

			Assert.True( store.TakeGood( "gold", 10 ) );
			// With no gold left, purchases fail and create no instance, so only the first bow is
			// in instances.
			Assert.False( store.BuyItem( "sword" ) || store.BuyItem( "bow", out _ ) );
			Assert.Equal( (1, 1), (st.GetGoodAmount( "sword" ), st.instances.Count) );
		}
	}

	[Collection( "Unity" )]
	public class LibraryUnityTests
	{
		[Fact]
		public void IsNull_TakesDestroyedUnityObjectsAsNull()
		{
			// A destroyed Unity object still has a non-null C# reference, yet IsNull reports it as
			// null; a plain object is not null.
			var go = new UnityEngine.GameObject( "library_isnull" );
			Assert.False( go.IsNull() || new object().IsNull() );
			UnityEngine.Object.DestroyImmediate( go );
			Assert.True( go.IsNull() && ( (object)null ).IsNull() );
		}

		[Fact]
		public void Stat_EventReachesEveryTrackerOnce()
		{
			StatSystem.Init();
			Tracker t1 = new Tracker(), t2 = new Tracker();
			StatSystem.AddSystem( t1 );
			StatSystem.AddSystem( t2 );
			// Adding t1 a second time doesn't make it receive the event twice.
			StatSystem.AddSystem( t1 );
			var c = new EventPropertyCollection();
			c.AddProperty( "level", 5 );
			c.AddProperty( "hero", "knight" );
			StatSystem.SendEvent( "QH_segment", c );
			Assert.Single( t1.events );
			Assert.Equal( t1.events, t2.events );
			Assert.Equal( "QH_segment", t1.events[ 0 ].name );
			Assert.Equal( "knight", t1.events[ 0 ].props.properties[ "hero" ].GetValueAsString() );
		}

		[Fact]
		public void Stat_RefusesBeforeInitEmptyNamesAndDuplicates()
		{
			// m_initialized is forced false through reflection to test the uninitialised path, and
			// its old value is put back so later tests see the system as before.
			var initializedField = typeof( StatSystem ).GetField( "m_initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static );
			var wasInitialized = initializedField.GetValue( null );
			var early = new Tracker();
			initializedField.SetValue( null, false );
			StatSystem.AddSystem( early );
			StatSystem.SendEvent( "QH_early", new EventPropertyCollection() );
			initializedField.SetValue( null, wasInitialized );
			StatSystem.Init();
			StatSystem.SendEvent( "QH_late", new EventPropertyCollection() );
			// The tracker added while uninitialised gets neither the early event nor the one sent
			// after Init.
			Assert.Empty( early.events );

			var t = new Tracker();
			StatSystem.AddSystem( t );
			// Empty and null event names are dropped.
			StatSystem.SendEvent( "", new EventPropertyCollection() );
			StatSystem.SendEvent( null, new EventPropertyCollection() );
			Assert.Empty( t.events );

			var c = new EventPropertyCollection();
			c.AddProperty( "level", 5 );
			c.AddProperty( "level", 6 );
			c.AddProperty( "", true );
			c.AddSubproperties( "level", new EventPropertyCollection() );
			// A repeated property name keeps the first value, an empty name is dropped, and a
			// subproperty may not reuse a property's name.
			Assert.Single( c.properties );
			Assert.Equal( 5, c.properties[ "level" ].intValue );
			Assert.Empty( c.subproperties );
		}
	}
}
