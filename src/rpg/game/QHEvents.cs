/*
 * Turns game events into calls on one shared delegate and gives their parameter objects a compact
 * binary form. When the type initializes, reflection walks the public classes nested here. For
 * each instance field, taken in name order, it pairs a writer and a reader over a
 * ByteStreamBuffer, then sorts the classes by name so each gets a fixed index. A sender asks
 * GetSerializationToken for that index, and SerializeParameter writes it as one byte followed by
 * the fields. DeserializeParameter reads the byte back, creates an instance and fills it in the
 * same order. The Send methods only pick a QHEventType and a receiver and pass both, with the
 * payload, to sendEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using rpg.gameitem;
using rpg.gameobject;
using pellavel;


namespace rpg.game
{
    public static class QHEvents
    {
        /// <summary>
        /// Runs once before any static member is first used, so the registry is complete before a
        /// token is looked up. It builds one SerializationData per public nested class.
        /// SerializationData itself is left out because it is private. Types nested one level
        /// deeper, such as the Flags enum inside ItemDroppedParams, are not returned by
        /// GetNestedTypes on this class, so they get no entry either.
        /// </summary>
        static QHEvents()
        {
            m_serializable = new List<SerializationData>();
            m_typesToIndex = new Dictionary<Type, int>();

            // Only types declared directly inside QHEvents are scanned, so a parameter class
            // declared anywhere else never gets a token.
            foreach (Type type in typeof ( QHEvents ).GetNestedTypes ( BindingFlags.Public ))
            {
                if (type.IsClass ())
                {
                    SerializationData data = new SerializationData () { type = type };
                    
                    // Fields are sorted by name so their order does not depend on the order
                    // reflection returns them in, which is not guaranteed. Both the writer and the
                    // reader follow this order, so two processes built from the same class
                    // definitions agree on it. Inherited public fields are included:
                    // ObjectSpawnerDropEvent writes eventName, then loid. Properties, constants
                    // and static members such as actorHero and HERO_ID are not instance fields and
                    // are never sent. Renaming a field can move its place in the stream.
                    foreach (FieldInfo field in type.GetFields ( BindingFlags.Instance | BindingFlags.Public ).OrderBy ( fi => fi.Name ).ToArray ())
                    {
                        // Copies the loop variable into a local so each lambda captures its own
                        // FieldInfo, whatever the scoping rules of the foreach variable.
                        FieldInfo fi = field;
                        Type fieldType = fi.FieldType;

                        // Each branch adds exactly one writer and one reader, so the two action
                        // lists stay the same length and their entries match field for field.
                        if (fieldType == typeof (int))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteInt ( (int) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadInt()) );
                        }
                        else if (fieldType == typeof(float))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteFloat ( (float) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadFloat()) );
                        }
                        else if (fieldType == typeof(byte))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteByte ( (byte) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadByte()) );
                        }
                        else if (fieldType == typeof(string))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteString ( (string) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadString()) );
                        }
                        else if (fieldType == typeof(bool))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteBool ( (bool) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadBool()) );
                        }
                        else if (fieldType == typeof(GameItem))
                        {
                            // A null GameItem is written as a null string. Otherwise the field
                            // carries the text produced by Serializer.Serialize_WithTypeName.
                            data.serializationActions.Add (( d, buf ) =>
                            {
                                object value = fi.GetValue ( d );
                                buf.WriteString ( value != null ? Serializer.Serialize_WithTypeName ( value ) : null );
                            } );

                            // The reader passes the string read from the buffer to
                            // Serializer.Deserialize without a null check, so a null item depends
                            // on how Serializer handles that input.
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, Serializer.Deserialize(buf.ReadString())) );
                        }
                        else if (fieldType.IsEnum())
                        {
                            // Enum fields travel as an int. The reader stores that int back into
                            // the field.
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteInt ( (int) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadInt()) );
                        }
                        else if (fieldType == typeof(Position))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WritePosition ( (Position) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadPosition()) );
                        }
                        else if (fieldType == typeof(Rotation))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteRotation ( (Rotation) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadRotation()) );
                        }
                        else if (fieldType == typeof(Transformation))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteTransformation ( (Transformation) fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadTransformation()) );
                        }
                        else if (fieldType == typeof(object))
                        {
                            data.serializationActions.Add ( ( d, buf ) => buf.WriteObject ( fi.GetValue ( d ) ) );
                            data.deserializationActions.Add ( (d, buf) => fi.SetValue (d, buf.ReadObject()) );
                        }
                        else
                            LOG.ErrorF ( "QHEvents: unknown type {0}. parameter type={1}", fieldType.FullName, data.type.FullName );
                    }

                    // A class is registered even if it has no supported fields. Such a class sends
                    // only its token byte.
                    m_serializable.Add ( data );
                }

            }
            
            // Sorting by the short type name makes each index depend only on the set of class
            // names, not on reflection order. Adding, removing or renaming a nested class shifts
            // the index of every class that sorts after it, so sender and receiver must be built
            // from the same definitions. For example, CustomEventParams sorts before DamageParams.
            m_serializable.Sort ( ( r1, r2 ) => String.Compare ( r1.type.Name, r2.type.Name ) );

            // Reverse map from type to index. A type's token is its position in the sorted list.
            for (int i = 0; i < m_serializable.Count; i++)
                m_typesToIndex[ m_serializable[ i ].type ] = i;
        }

        /// <summary>
        /// Returns -1 for a null payload, for a type that fails the IsClass test, and for any type
        /// not in the registry. Strings, boxed numbers or enums, Transformation and PUNServer.Event
        /// payloads all fail the dictionary lookup. The match is on the exact runtime type, so a
        /// subclass has its own token only because it is also a public nested class here, as with
        /// the three CustomEventParams subclasses.
        /// </summary>
        public static int GetSerializationToken ( object data )
        {
            if (data == null) return -1;
            Type type = data.GetType ();
            if (!type.IsClass ()) return -1;
            
            int result;
            if (!m_typesToIndex.TryGetValue ( type, out result ))
                return -1;

            return result;
        }

        /// <summary>
        /// Precondition: serializationToken comes from GetSerializationToken and is not -1, because
        /// -1 is not a valid list index. Since the token is written as a single byte, only indices
        /// 0 to 255 survive the round trip. data must be an instance of the registered type,
        /// because every writer reads its field through FieldInfo.GetValue on data.
        /// </summary>
        public static void SerializeParameter ( int serializationToken, object data, ByteStreamBuffer buf )
        {
            SerializationData sd = m_serializable[ serializationToken ];
            
            buf.WriteByte ( (byte) serializationToken );

            foreach (Action<object, ByteStreamBuffer> action in sd.serializationActions)
                action ( data, buf );
        }

        /// <summary>
        /// Mirror of SerializeParameter. The buffer must be positioned at the token byte that
        /// SerializeParameter wrote. The method reads the token, creates an instance of that type
        /// and runs the readers in the same field-name order. The byte is read as 0 to 255 and used
        /// directly as a list index.
        /// </summary>
        public static object DeserializeParameter ( ByteStreamBuffer buf )
        {
            int typeIndex = buf.ReadByte ();
            SerializationData sd = m_serializable[ typeIndex ];
            
            // Requires a public parameterless constructor. DialogSpeechParams declares one
            // explicitly because its other constructor would otherwise remove the default one.
            object data = Activator.CreateInstance ( sd.type );

            foreach (Action<object, ByteStreamBuffer> action in sd.deserializationActions)
                action ( data, buf );
            
            return data;
        }

        /// <summary>
        /// Splits an item into either the full object or only its id. Both outputs start as null.
        /// If gi tests false, neither is set. If gi.needSave is true, the object itself is stored
        /// and later travels through the GameItem serialization branch. Otherwise only gi.itemID is
        /// stored. So for an item that tests true, exactly one of the two outputs is non-null.
        /// </summary>
        public static void SetGameItemParameter ( GameItem gi, out GameItem gameItem, out string itemID )
        {
            gameItem = null;
            itemID = null;
            
            // The ! operator here uses whatever boolean conversion GameItem defines, rather than a
            // plain reference comparison with null.
            if(!gi) return;
            
            if(gi.needSave)
                gameItem = gi;
            else 
                itemID = gi.itemID;
        }

        /// <summary>
        /// Registration record for one parameter class. Entry i in serializationActions and entry i
        /// in deserializationActions handle the same field, in field-name order.
        /// </summary>
        private class SerializationData
        {
            public Type type;
            public List<Action<object, ByteStreamBuffer>> serializationActions = new List<Action<object, ByteStreamBuffer>> ();
            public List<Action<object, ByteStreamBuffer>> deserializationActions = new List<Action<object, ByteStreamBuffer>> ();
        }
        
        /// <summary>
        /// Index in this list is the token written on the wire.
        /// </summary>
        private static List<SerializationData> m_serializable;
        /// <summary>
        /// Inverse of m_serializable. Filled only by the static constructor.
        /// </summary>
        private static Dictionary<Type, int> m_typesToIndex;
        
        
        /// <summary>
        /// Every Send method funnels through this delegate as (receiver id, event type, payload).
        /// The payload can be null, a boxed value, a string, or one of the nested parameter
        /// classes. Several callers pass null as the receiver for a broadcast. The delegate must be
        /// assigned before any Send method runs, or the call throws NullReferenceException.
        /// </summary>
        public static Action<string, QHEventType, object> sendEvent; // send event to the heroID's

        #region game events
        #region client to player
        
        /// <summary>
        /// Built through Create so that exactly one of gameItem and itemID is filled for a valid
        /// item. On the wire the fields go in the order amount, gameItem, itemID, type.
        /// </summary>
        public class PutToBackpackParams
        {
            public Hero.BackpackType type;
            public GameItem gameItem;
            public string itemID;
            public int amount;

            /// <summary>
            /// type and amount are copied as given. The item goes through SetGameItemParameter,
            /// which decides between embedding the object and sending only its id.
            /// </summary>
            public static PutToBackpackParams Create (Hero.BackpackType type, GameItem gameItem, int amount)
            {
                PutToBackpackParams result = new PutToBackpackParams
                {
                    type = type,
                    amount = amount
                };
                
                SetGameItemParameter ( gameItem, out result.gameItem, out result.itemID );

                return result;
            }
        }

        /// <summary>
        /// The M2P and S2S events carry the same PutToBackpackParams payload and differ only in
        /// event type.
        /// </summary>
        public static void SendM2P_PutToBackpack(string heroID, PutToBackpackParams p)
        {
            sendEvent(heroID, QHEventType.M2P_PutToBackpack, p);
        }

        public static void SendS2S_OnPutToBackpack(string heroID, PutToBackpackParams p)
        {
            sendEvent(heroID, QHEventType.S2S_OnPutToBackpack, p);
        }
        
        public class TakeFromBackpackParams
        {
            public Hero.BackpackType type;
            public string entityID;
            public int amount;
        }

        public static void SendM2P_TakeFromBackpack(string heroID, TakeFromBackpackParams p)
        {
            sendEvent(heroID, QHEventType.M2P_TakeFromBackpack, p);
        }

        public static void SendS2S_TakenFromBackpack(string heroID, TakeFromBackpackParams p)
        {
            sendEvent(heroID, QHEventType.S2S_TakenFromBackpack, p);
        }

        /// <summary>
        /// Sends no payload, so the delegate receives null and GetSerializationToken would return
        /// -1 for it.
        /// </summary>
        public static void SendS2S_BackpackFull(string heroID)
        {
            sendEvent(heroID, QHEventType.S2S_BackpackFull, null);
        }

        /// <summary>
        /// The receiver here is the state machine's loid, and the new state is a plain string
        /// payload.
        /// </summary>
        public static void SendM2M_SMSetState(string smLoid, string state)
        {
            sendEvent(smLoid, QHEventType.M2M_SMSetState, state);
        }

        public static void SendM2A_SMStateSet(string smLoid, string state)
        {
            sendEvent(smLoid, QHEventType.M2A_SMStateSet, state);
        }
        
        public class SwapBackpackSlotsParams
        {
            public Hero.BackpackType type1;
            public int slot1;
            public Hero.BackpackType type2;
            public int slot2;
        }

        public static void SendS2S_SwapBackpackSlots(string heroID, SwapBackpackSlotsParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SwapBackpackSlots, p);
        }

        public static void SendS2S_BackpackSlotsSwapped(string heroID, SwapBackpackSlotsParams p)
        {
            sendEvent(heroID, QHEventType.S2S_BackpackSlotsSwapped, p);
        }
        
        public class SortBackpackSlotsParams
        {
            public Hero.BackpackType backpackType;
            public Hero.BackpackSortingType sortingType;
        }

        public static void SendS2S_SortBackpackSlots(string heroID, SortBackpackSlotsParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SortBackpackSlots, p);
        }

        /// <summary>
        /// The payload is a bare BackpackType enum value, boxed, not a parameter class.
        /// </summary>
        public static void SendS2S_BackpackSlotsSorted(string heroID, Hero.BackpackType p)
        {
            sendEvent(heroID, QHEventType.S2S_BackpackSlotsSorted, p);
        }
        
        public static void SendM2A_TaskSetPointer(string objectLoid)
        {
            sendEvent(null /* send everyone */, QHEventType.M2A_TaskSetPointer, objectLoid);
        }
        
        public static void SendM2A_TaskGot(string nodeID, string description)
        {
            sendEvent(nodeID, QHEventType.M2A_TaskGot, description);
        }
        
        public static void SendM2A_TaskComplete(string nodeID, string description)
        {
            sendEvent(nodeID, QHEventType.M2A_TaskComplete, description);
        }
        
        public static void SendM2A_CloseTasks(string nodeID, string npcID)
        {
            sendEvent(nodeID, QHEventType.M2A_CloseTasks, npcID);
        }
        
        public static void SendM2A_DecorationEvent(string eventName)
        {
            sendEvent(null /* send everyone */, QHEventType.M2A_DecorationEvent, eventName);
        }
        
        /// <summary>
        /// Holds an added item in one of three forms: its itemID, its embedded GameItem, or just
        /// the hero flag. Which form is used is decided in Create.
        /// </summary>
        public class GameItemAddedParams
        {
            public string itemID;
            public bool hero;
            public GameItem gameItem;
            public string loid;
            public Position position;

            /// <summary>
            /// gi is dereferenced without a check, so it must not be null. Trace: if needSave is
            /// false, only itemID is set. If needSave is true and gi.type is not Hero, gameItem
            /// holds gi. If needSave is true and gi.type is Hero, only hero becomes true and
            /// neither item field is set. loid and position are copied in every case.
            /// </summary>
            public static GameItemAddedParams Create (GameItem gi, string loid, Position position)
            {
                GameItemAddedParams result = new GameItemAddedParams
                {
                    loid = loid, 
                    position = position
                };

                if (!gi.needSave)
                    result.itemID = gi.itemID;
                else
                {
                    if (gi.type != GameItem.Type.Hero)
                        result.gameItem = gi;
                    else result.hero = true;
                }


                return result;
            }
        }
        
        /// <summary>
        /// Both GameItemAdded events pass null as the receiver.
        /// </summary>
        public static void SendM2A_GameItemAdded(GameItemAddedParams p)
        {
            sendEvent(null, QHEventType.M2A_GameItemAdded, p);
        }

        public static void SendS2S_GameItemAdded(GameItemAddedParams p)
        {
            sendEvent(null, QHEventType.S2S_GameItemAdded, p);
        }
        
        public static void SendM2A_GameItemDeleted(string loid)
        {
            sendEvent(loid, QHEventType.M2A_GameItemDeleted, null);
        }
        
        public static void SendM2A_Transform(string loid, Transformation transform)
        {
            sendEvent(loid, QHEventType.M2A_Transform, transform);
        }
        
        public static void SendM2A_EnemySetImmune(string loid, bool immune)
        {
            sendEvent(loid, QHEventType.M2A_EnemySetImmune, immune);
        }
        
        /// <summary>
        /// One hit from an attacker. The attacker is the event receiver, and the target is named
        /// inside the payload. pushBackImpulse travels as a Position through the Position branch.
        /// </summary>
        public class HitParams
        {
            public string target;
            public DamageType damageType;
            public float damage;
            public Position pushBackImpulse;
            public string targetPointID;
        }
        
        public static void SendA2A_Hit(string attacker, HitParams p)
        {
            sendEvent(attacker, QHEventType.A2A_Hit, p);
        }
        
        /// <summary>
        /// Sent with S2S_Damaged to the damaged object's loid. It splits the incoming damage into
        /// receivedDamage and blockedDamage.
        /// </summary>
        public class DamageParams
        {
            public string attacker;
            public float receivedDamage;
            public float blockedDamage;
            public DamageType damageType;
            public Position pushBackImpulse;
            public string targetPointID;
        }

        public static void SendS2S_Damaged(string loid, DamageParams p)
        {
            sendEvent(loid, QHEventType.S2S_Damaged, p);
        }
        
        public static void SendS2S_SetTarget(string loid, string target)
        {
            sendEvent(loid, QHEventType.S2S_SetTarget, target);
        }
        
        public class FreezeParams
        {
            public string target;
            public float duration;
        }
        
        public static void SendA2A_Freeze(string attacker, FreezeParams p)
        {
            sendEvent(attacker, QHEventType.A2A_Freeze, p);
        }

        public static void SendS2S_Frozen(string loid, float duration)
        {
            sendEvent(loid, QHEventType.S2S_Frozen, duration);
        }
        
        public static void SendM2M_Explode(string loid, string dropperID)
        {
            sendEvent(loid, QHEventType.M2M_Explode, dropperID);
        }
        
        public static void SendM2A_Exploded(string loid)
        {
            sendEvent(loid, QHEventType.M2A_Exploded, null);
        }
        
        public static void SendA2M_Interact(string loid, string target)
        {
            sendEvent(loid, QHEventType.A2M_Interact, target);
        }
        
        public static void SendA2M_StopInteraction(string loid, string target)
        {
            sendEvent(loid, QHEventType.A2M_StopInteraction, target);
        }
        
        public static void SendM2M_InteractQuest(string loid, string target)
        {
            sendEvent(loid, QHEventType.M2M_InteractQuest, target);
        }
        
        public static void SendM2A_OnInteraction(string loid, string actorID)
        {
            sendEvent(loid, QHEventType.M2A_OnInteraction, actorID);
        }
        
        public static void SendM2A_InteractionFailed(string loid, string target)
        {
            sendEvent(loid, QHEventType.M2A_InteractionFailed, target);
        }
        
        public class InteractionProgressParams
        {
            public string actorID;
            public byte progress; // 0 to 100
        }
        
        public static void SendM2A_InteractionProgress(string loid, InteractionProgressParams p)
        {
            sendEvent(loid, QHEventType.M2A_InteractionProgress, p);
        }
        
        public static void SendM2A_AvailableForInteraction(string loid, bool available)
        {
            sendEvent(loid, QHEventType.M2A_AvailableForInteraction, available);
        }
        
        public static void SendM2A_InteractionStopped(string loid, string actorID)
        {
            sendEvent(loid, QHEventType.M2A_InteractionStopped, actorID);
        }
        
        public static void SendM2A_Interacted(string loid, string actorID)
        {
            sendEvent(loid, QHEventType.M2A_Interacted, actorID);
        }
        
        public static void SendM2A_Activate(string loid, bool active)
        {
            sendEvent(loid, QHEventType.M2A_Activate, active);
        }
        
        public static void SendA2M_PickItem(string actorLoid, string dropLoid)
        {
            sendEvent(actorLoid, QHEventType.A2M_PickItem, dropLoid);
        }
        
        public static void SendM2P_PickItemFailed(string actorLoid, string dropLoid)
        {
            sendEvent(actorLoid, QHEventType.M2P_PickItemFailed, dropLoid);
        }
        
        public static void SendM2A_ItemPicked(string actorLoid, string loid)
        {
            sendEvent(actorLoid, QHEventType.M2A_ItemPicked, loid);
        }
        
        public class ItemPickedParams
        {
            public string itemID;
            public GameItem gameItem;
            public int amount;
            public bool showPickedItem;

            /// <summary>
            /// Applies the same either-object-or-id rule as PutToBackpackParams through
            /// SetGameItemParameter. amount and showPickedItem are copied as given.
            /// </summary>
            public static ItemPickedParams Create ( GameItem gi, int amount, bool showPickedItem )
            {
                ItemPickedParams result = new ItemPickedParams () { amount = amount, showPickedItem = showPickedItem };
                SetGameItemParameter ( gi, out result.gameItem, out result.itemID );
                
                return result;
            }
        }

        public static void SendM2P_ItemPicked(string actorLoid, ItemPickedParams p)
        {
            sendEvent(actorLoid, QHEventType.M2P_ItemPicked, p);
        }
        
        public static void SendS2S_ItemPicked(string actorLoid, string loid)
        {
            sendEvent(actorLoid, QHEventType.S2S_ItemPicked, loid);
        }
        
        public static void SendS2S_EquipItem(string actorLoid, string entityID)
        {
            sendEvent(actorLoid, QHEventType.S2S_EquipItem, entityID);
        }
        
        /// <summary>
        /// Although its name lacks the Params suffix, it is registered like every other public
        /// nested class and gets its own token.
        /// </summary>
        public class EquipFromBackpack
        {
            public int slot; // backpack slot index
            public string equipped; // entity id
        }
        
        public static void SendS2S_EquipFromBackpack (string actorLoid, EquipFromBackpack p)
        {
            sendEvent(actorLoid, QHEventType.S2S_EquipFromBackpack, p);
        }
        
        public static void SendS2S_ItemEquipped(string actorLoid, string entityID)
        {
            sendEvent(actorLoid, QHEventType.S2S_ItemEquipped, entityID);
        }
        
        public static void SendA2O_ItemEquipped(string actorLoid, string itemID)
        {
            sendEvent(actorLoid, QHEventType.A2O_ItemEquipped, itemID);
        }
        
        public static void SendS2S_UnequipItem(string actorLoid, string entityID)
        {
            sendEvent(actorLoid, QHEventType.S2S_UnequipItem, entityID);
        }
        
        public class UseItemParams
        {
            public int slot; // backpack slot index
            public Hero.BackpackType backpack; // backpack type
            public bool quickPanel; // if true, slot index is quick panel slot index and backpack type must be ignored
        }
        
        public static void SendS2S_UseItem (string heroID, UseItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_UseItem, p);
        }

        public static void SendS2S_ItemUsed(string heroID, string entityID)
        {
            sendEvent(heroID, QHEventType.S2S_ItemUsed, entityID);
        }

        public static void SendA2A_BuyItem(string heroID, string itemID)
        {
            sendEvent(heroID, QHEventType.A2A_BuyItem, itemID);
        }

        public class ItemBoughtParams
        {
            public string entityID;
            public GameItem gameItem;

            /// <summary>
            /// The id of an item that needs no saving is stored in entityID, because that is the
            /// field passed to SetGameItemParameter's itemID output.
            /// </summary>
            public static ItemBoughtParams Create ( GameItem gi )
            {
                ItemBoughtParams result = new ItemBoughtParams ();
                SetGameItemParameter ( gi, out result.gameItem, out result.entityID );
                
                return result;
            }
        }

        public static void SendS2S_ItemBought ( string heroID, ItemBoughtParams p )
        {
            sendEvent(heroID, QHEventType.S2S_ItemBought, p);
        }
        
        public class SendSellItemParams
        {
            public string entityID;
            public string shopName;
            public int amount;
        }
        
        public static void SendS2S_SellItem ( string heroID, SendSellItemParams p )
        {
            sendEvent(heroID, QHEventType.S2S_SellItem, p);
        }
        
        public class SendItemSoldParams
        {
            public string entityID;
            public int amount;
        }
        
        public static void SendS2S_ItemSold ( string heroID, SendItemSoldParams p )
        {
            sendEvent(heroID, QHEventType.S2S_ItemSold, p);
        }
        
        public class SendUpgradeItemParams
        {
            public string entityID;
            public string parameterID;
        }
        
        public static void SendS2S_UpgradeItem(string heroID, SendUpgradeItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_UpgradeItem, p);
        }

        public static void SendA2A_ItemUpgraded(string heroID, SendUpgradeItemParams p)
        {
            sendEvent(heroID, QHEventType.A2A_ItemUpgraded, p);
        }
        
        public class SetQuickPanelItemParams
        {
            public int slot;
            public string entityID;
        }
        
        public static void SendS2S_SetQuickPanelItem(string heroID, SetQuickPanelItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SetQuickPanelItem, p);
        }

        public static void SendS2S_QuickPanelItemSet(string heroID, SetQuickPanelItemParams p)
        {
            sendEvent(heroID, QHEventType.S2S_QuickPanelItemSet, p);
        }
        
        public class SetQuickPanelSkillParams
        {
            public int slot;
            public Hero.SkillType skillType;
        }

        public static void SendS2S_SetQuickPanelSkill (string heroID, SetQuickPanelSkillParams p)
        {
            sendEvent(heroID, QHEventType.S2S_SetQuickPanelSkill, p);
        }

        public static void SendS2S_QuickPanelSkillSet ( string heroID, SetQuickPanelSkillParams p )
        {
            sendEvent(heroID, QHEventType.S2S_QuickPanelSkillSet, p);
        }
        
        public static void SendA2A_Die(string loid, DamageType deathCause)
        {
            sendEvent(loid, QHEventType.A2A_Die, deathCause);
        }

        public static void SendS2S_Dead(string loid, DamageType deathCause)
        {
            sendEvent(loid, QHEventType.S2S_Dead, deathCause);
        }
        
        public static void SendS2S_DeathShown(string loid, DamageType deathCause)
        {
            sendEvent(loid, QHEventType.S2S_DeathShown, deathCause);
        }
        
        public static void SendM2A_Resurrected(string loid, float health)
        {
            sendEvent(loid, QHEventType.M2A_Resurrected, health);
        }
        
        public class DropParams
        {
            public string dropID;
            public Position position;
        }
        
        public static void SendM2M_Drop(string loid, DropParams p)
        {
            sendEvent(loid, QHEventType.M2M_Drop, p);
        }
        
        public class DropFromBackpackParams
        {
            public Hero.BackpackType type;
            public int slot;
            public int amount;
        }

        public static void SendS2S_DropFromBackpack (string heroID, DropFromBackpackParams p)
        {
            sendEvent(heroID, QHEventType.S2S_DropFromBackpack, p);
        }

        public static void SendS2S_DropEquipped(string heroID, string entityID)
        {
            sendEvent(heroID, QHEventType.S2S_DropEquipped, entityID);
        }

        /// <summary>
        /// Uses separate bool fields for its options. ItemDroppedParams packs the matching options
        /// into one flags byte instead.
        /// </summary>
        public class DropItemParams
        {
            public Position position;
            public Position downPos;
            
            public byte dropSequenceIndex;

            public bool playSound;
            public bool chest;
            public bool sendOther;
        }

        public static void SendS2S_ItemDropped(string loid, DropItemParams p)
        {
            sendEvent(loid, QHEventType.S2S_ItemDropped, p);
        }

        /// <summary>
        /// flags is a plain byte, so it travels through the byte branch. The Flags enum only names
        /// its bits, for example PlaySound | Chest gives 3.
        /// </summary>
        public class ItemDroppedParams
        {
            public string itemID;
            public GameItem gameItem;
            public int amount;
            public Position position;
            public Position downPos;
            public byte dropSequenceIndex;
            public byte flags;

            /// <summary>
            /// Bit values for ItemDroppedParams.flags. This enum is nested inside
            /// ItemDroppedParams, so the registry never sees it.
            /// </summary>
            [Flags]
            public enum Flags : byte
            {
                PlaySound = 1,
                Chest = 2
            }
        }
        
        public static void SendA2O_ItemDropped(string loid, ItemDroppedParams p)
        {
            sendEvent(loid, QHEventType.A2O_ItemDropped, p);
        }

        public class ItemLoosedParams
        {
            public string itemID;
            public int amount;
            public byte sequenceIndex;
            public bool playSound;
        }
        
        public static void SendA2A_ItemLoosed(string heroID, ItemLoosedParams p)
        {
            sendEvent(heroID, QHEventType.A2A_ItemLoosed, p);
        }
        
        public static void SendA2M_TakeToHand(string senderID, string itemLoid)
        {
            sendEvent(senderID, QHEventType.A2M_TakeToHand, itemLoid);
        }

        public class TakeToHandFromBackpackParams
        {
            public Hero.BackpackType type;
            public string entityID;
        }

        public static void SendA2M_TakeToHandFromBackpack(string senderID, TakeToHandFromBackpackParams p)
        {
            sendEvent(senderID, QHEventType.A2M_TakeToHandFromBackpack, p);
        }
        
        public static void SendM2A_TakenToHand(string receiver, string itemLoid)
        {
            sendEvent(receiver, QHEventType.M2A_TakenToHand, itemLoid);
        }
        
        public static void SendM2P_InHand(string receiver, string inHand)
        {
            sendEvent(receiver, QHEventType.M2P_InHand, inHand);
        }
        
        public static void SendM2P_Freed(string receiver, string inHand)
        {
            sendEvent(receiver, QHEventType.M2P_Freed, inHand);
        }

        public static void SendA2M_DropFromHand(string senderID, string itemLOID)
        {
            sendEvent(senderID, QHEventType.A2M_DropFromHand, itemLOID);
        }
        
        public static void SendM2A_DroppedFromHand(string senderID, string itemLOID)
        {
            sendEvent(senderID, QHEventType.M2A_DroppedFromHand, itemLOID);
        }

        /// <summary>
        /// Sent with M2M_Spawn to the spawner's loid. position and rotation travel through the
        /// Position and Rotation branches.
        /// </summary>
        public class SpawnParams
        {
            public string spawnID;
            public int heroLevel;
            public Position position;
            public Rotation rotation;
        }
        
        public static void SendM2M_Spawn(string loid, SpawnParams p)
        {
            sendEvent(loid, QHEventType.M2M_Spawn, p);
        }

        public static void SendM2M_Spawned(string spawner, string spawned)
        {
            sendEvent(spawner, QHEventType.M2M_Spawned	, spawned);
        }
        
        /// <summary>
        /// transform travels through the Transformation branch. S2S_HeroSkillUsed sends only the
        /// skill type, as a boxed enum.
        /// </summary>
        public class HeroSkillUsedParams
        {
            public Hero.SkillType skillType;
            public Transformation transform;
        }
        
        public static void SendA2A_HeroSkillUsed(string heroID, HeroSkillUsedParams p)
        {
            sendEvent(heroID, QHEventType.A2A_HeroSkillUsed, p);
        }
        
        public static void SendS2S_HeroSkillUsed(string heroID, Hero.SkillType skillType)
        {
            sendEvent(heroID, QHEventType.S2S_HeroSkillUsed, skillType);
        }
        
        public static void SendS2S_UpgradeHeroSkill(string heroID, Hero.SkillType skillType)
        {
            sendEvent(heroID, QHEventType.S2S_UpgradeHeroSkill, skillType);
        }
        
        public static void SendS2S_HeroSkillUpgraded(string heroID, Hero.SkillType skillType)
        {
            sendEvent(heroID, QHEventType.S2S_HeroSkillUpgraded, skillType);
        }

        public static void SendS2S_UseHeroPoint(string heroID, Hero.PointType pointType)
        {
            sendEvent(heroID, QHEventType.S2S_UseHeroPoint, pointType);
        }

        public static void SendS2S_HeroPointUsed(string heroID, Hero.PointType pointType)
        {
            sendEvent(heroID, QHEventType.S2S_HeroPointUsed, pointType);
        }

        /// <summary>
        /// Shared by the A2A_Heal request and the S2S_Healed notification. value is a float, and
        /// healer is an id string.
        /// </summary>
        public class HealParam
        {
            public float value;
            public string healer;
        }

        public static void SendA2A_Heal(string receiver, HealParam p)
        {
            sendEvent(receiver, QHEventType.A2A_Heal, p);
        }

        public static void SendS2S_Healed(string loid, HealParam p)
        {
            sendEvent(loid, QHEventType.S2S_Healed, p);
        }
        
        /// <summary>
        /// Carries several kinds of social action in one class. Fields the sender leaves unset
        /// travel as null strings or 0.
        /// </summary>
        public class SocialParam
        {
            public string itemID;
            public string gesture;
            public string emoji;
            public int kicked;
            public string kicker;
        }

        public static void SendA2A_Social(string receiver, SocialParam p)
        {
            sendEvent(receiver, QHEventType.A2A_Social, p);
        }
        
        /// <summary>
        /// loid and itemID describe the object that entered or left the trigger. The trigger's own
        /// loid is the event receiver.
        /// </summary>
        public class OnTriggerParam
        {
            public string loid;
            public string itemID;
        }

        public static void SendM2A_OnTriggerEnter(string triggerLOID, OnTriggerParam p)
        {
            sendEvent(triggerLOID, QHEventType.M2A_OnTriggerEnter, p);
        }
        
        public static void SendM2A_OnTriggerExit(string triggerLOID, OnTriggerParam p)
        {
            sendEvent(triggerLOID, QHEventType.M2A_OnTriggerExit, p);
        }
        
        public static void SendA2A_Dig ( string loid, Position position )
        {
            sendEvent(loid, QHEventType.A2A_Dig, position);
        }

        public class ExitLocationParam
        {
            public string locationID;
            public string enterID;
            public bool locationComplete;
        }

        public static void SendS2S_ExitLocation ( string heroID, ExitLocationParam p )
        {
            sendEvent(heroID, QHEventType.S2S_ExitLocation, p);
        }
        #endregion //client to player
       
        #region quests
        /// <summary>
        /// Sent with a null receiver for both the M2M and M2A dialog-start events.
        /// </summary>
        public class StartDialogParams
        {
            public string heroID;
            public string npcID;
            public string npcIcon; // to all
            public string senderID; // to the sender
        }

        public static void SendM2M_StartDialog(StartDialogParams p)
        {
            sendEvent(null /* send to everyone */, QHEventType.M2M_StartDialog, p);
        }

        public static void SendM2A_DialogStart(StartDialogParams p)
        {
            sendEvent(null /* send to everyone */, QHEventType.M2A_DialogStart, p);
        }
        
        /// <summary>
        /// Argument order differs from most methods here: the first argument, nodeID, is the
        /// payload, and the second, npc, is the receiver.
        /// </summary>
        public static void SendM2A_DialogEnd(string nodeID, string npc)
        {
            sendEvent(npc, QHEventType.M2A_DialogEnd, nodeID);
        }

        public class DialogAvailableParams
        {
            public string nodeID;
            public bool available;
        }
        
        public static void SendM2A_DialogAvailable(string npc, DialogAvailableParams p)
        {
            sendEvent(npc, QHEventType.M2A_DialogAvailable, p);
        }
        
        public static void SendM2A_DialogNeedTalk(string npc, bool need)
        {
            sendEvent(npc, QHEventType.M2A_DialogNeedTalk, need);
        }

        /// <summary>
        /// On the wire only the five instance fields travel, in the order actorID, branch,
        /// experienceID, senderID, text. HERO_ID and actorHero are computed or constant and are not
        /// sent.
        /// </summary>
        public class DialogSpeechParams
        {
            public string actorID;
            public string text;
            public bool branch;
            public string senderID;
            public string experienceID;
            
            public const string HERO_ID = "hero";

            /// <summary>
            /// True when actorID equals the HERO_ID marker. It is a property, so the receiver
            /// recomputes it from the deserialized actorID.
            /// </summary>
            public bool actorHero { 
                get { 
                    return actorID == HERO_ID;
                }
            }
            
            /// <summary>
            /// Needed by DeserializeParameter, whose Activator.CreateInstance call requires a
            /// parameterless constructor once another constructor is declared.
            /// </summary>
            public DialogSpeechParams () {}
            
            /// <summary>
            /// experienceID is not set here and stays null unless assigned afterwards. branch
            /// defaults to false.
            /// </summary>
            public DialogSpeechParams (string actorID, string text, string senderID, bool branch = false)
            {
                this.actorID = actorID;
                this.text = text;
                this.branch = branch;
                this.senderID = senderID;
            }
        }
        
        public static void SendM2A_DialogSetSpeech(string npcID, DialogSpeechParams p)
        {
            sendEvent(npcID, QHEventType.M2A_DialogSetSpeech, p);
        }
        
        public static void SendA2M_NextDialog(string nodeID, string heroID)
        {
            sendEvent(nodeID, QHEventType.A2M_NextDialog, heroID);
        }
        
        public static void SendM2A_DialogNext(string nodeID)
        {
            sendEvent(nodeID, QHEventType.M2A_DialogNext, null);
        }
        
        /// <summary>
        /// Has the same shape as DialogGiveItemParams and DialogTakeItemParams. Each is still a
        /// separate class with its own token.
        /// </summary>
        public class DialogSetGiveItemParams
        {
            public string itemID;
            public int amount;
        }
        
        public static void SendM2A_DialogSetGiveItem(string npcID, DialogSetGiveItemParams p)
        {
            sendEvent(npcID, QHEventType.M2A_DialogSetGiveItem, p);
        }
        
        public class DialogGiveItemParams
        {
            public string itemID;
            public int amount;
        }
        
        public static void SendM2M_DialogGiveItem(string nodeID, DialogGiveItemParams p)
        {
            sendEvent(nodeID, QHEventType.M2M_DialogGiveItem, p);
        }
        
        public class DialogTakeItemParams
        {
            public string itemID;
            public int amount;
        }
        
        public static void SendM2M_DialogTakeItem(string nodeID, DialogTakeItemParams p)
        {
            sendEvent(nodeID, QHEventType.M2M_DialogTakeItem, p);
        }
        
        public static void SendM2A_AddQuestItem(string sender, string questItemID)
        {
            sendEvent(sender, QHEventType.M2A_AddQuestItem, questItemID);
        }
        
        public static void SendM2A_GiveQuestItem(string sender, string questItemID)
        {
            sendEvent(sender, QHEventType.M2A_GiveQuestItem, questItemID);
        }
        
        public static void SendM2A_TakeQuestItem(string sender, string questItemID)
        {
            sendEvent(sender, QHEventType.M2A_TakeQuestItem, questItemID);
        }
        
        public static void SendM2M_QuestAddExperience(string sender, string experienceID)
        {
            sendEvent(sender, QHEventType.M2M_QuestAddExperience, experienceID);
        }
        
        /// <summary>
        /// experience is sent as a boxed int, not a parameter class.
        /// </summary>
        public static void SendM2A_AddExperience(string receiver, int experience)
        {
            sendEvent(receiver, QHEventType.M2A_AddExperience, experience);
        }
        
        public static void SendS2S_ExperienceAdded(string receiver, int experience)
        {
            sendEvent(receiver, QHEventType.S2S_ExperienceAdded, experience);
        }
        #endregion //quests
        
        #region location
        
        public static void SendM2A_OpenLocation(string sender, string locationID)
        {
            sendEvent(sender, QHEventType.M2A_OpenLocation, locationID);
        }
        
        /// <summary>
        /// A broadcast with no payload: both receiver and payload are null.
        /// </summary>
        public static void SendM2A_OnLocationEnter()
        {
            sendEvent(null, QHEventType.M2A_OnLocationEnter, null);
        }
        
        public static void SendM2A_LocationCompleted(string locationID)
        {
            sendEvent(null, QHEventType.M2A_LocationCompleted, locationID);
        }
        
        public static void SendM2A_OnLocationExit(string toLocationID)
        {
            sendEvent(null, QHEventType.M2A_OnLocationExit, toLocationID);
        }

        /// <summary>
        /// sceneName is the string payload. The receiver is the sender's id.
        /// </summary>
        public static void SendM2M_LoadScene(string sender, string sceneName)
        {
            sendEvent(sender, QHEventType.M2M_LoadScene, sceneName);
        }

        public static void SendM2A_OnSecretFound()
        {
            sendEvent(null, QHEventType.M2A_OnSecretFound, null);
        }
        #endregion        
        
        public static void SendM2A_PlayMusic(string sender, string music)
        {
            sendEvent(sender, QHEventType.M2A_PlayMusic, music);
        }
        
        public static void SendM2A_PlayCutscene(string sender, string scene)
        {
            sendEvent(sender, QHEventType.M2A_PlayCutscene, scene);
        }
        
        public static void SendM2A_CompleteAchievement(string achievementID)
        {
            sendEvent(null, QHEventType.M2A_CompleteAchievement, achievementID);
        }

        /// <summary>
        /// Base for custom events. Each subclass is its own public nested class, so each gets its
        /// own token, and DeserializeParameter rebuilds the concrete subtype with the inherited
        /// eventName field included in name order. For example, ParticlesPlayParams writes
        /// eventName, name, then play.
        /// </summary>
        public class CustomEventParams
        {
            public string eventName;
        }

        public class ObjectSpawnerDropEvent : CustomEventParams
        {
            public string loid;
        }

        public class ParticlesPlayParams : CustomEventParams
        {
            public string name;
            public bool play;
        }

        public class PetOwnerParams : CustomEventParams
        {
            public string owner;
        }

        /// <summary>
        /// The four CustomEvent methods accept any CustomEventParams and differ only in the
        /// QHEventType they send.
        /// </summary>
        public static void SendM2A_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.M2A_CustomEvent, param);
        }

        public static void SendM2O_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.M2O_CustomEvent, param);
        }

        public static void SendA2A_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.A2A_CustomEvent, param);
        }

        public static void SendS2S_CustomEvent(string receiver, CustomEventParams param)
        {
            sendEvent(receiver, QHEventType.S2S_CustomEvent, param);
        }

        /// <summary>
        /// Both the variable name and its value are strings. The event goes out with a null
        /// receiver.
        /// </summary>
        public class SetQuestVariableParams
        {
            public string variable;
            public string value;
        }
        
        public static void SendM2M_SetQuestVariable(SetQuestVariableParams p)
        {
            sendEvent(null, QHEventType.M2M_SetQuestVariable, p);
        }
        
        public static void SendM2M_QuestEvent(string eventName)
        {
            sendEvent(null, QHEventType.M2M_QuestEvent, eventName);
        }
        
        /// <summary>
        /// Unlike the other Send methods, this one changes its argument before sending: the payload
        /// is an int, not the enum itself.
        /// </summary>
        public static void SendM2O_EnemyPlaySound(string enemyID, EnemySounds.SoundType soundType, bool looped = false)
        {
            // Looping is encoded in the sign of the value. For example, sound type 3 played looped
            // is sent as -3. Value 0 is SoundType.None, which has nothing to loop.
            int value = (int)soundType;
            if ( looped )
                value = -value;
            
            // The signed value is a boxed int, so it reaches sendEvent as a plain number rather
            // than a registered parameter class.
            sendEvent(enemyID, QHEventType.M2O_EnemyPlaySound, value);
        }
        
        /// <summary>
        /// A PUNServer.Event payload is sent with a null receiver. It is not nested here, so it has
        /// no token in this registry.
        /// </summary>
        public static void SendLocalServerEvent ( PUNServer.Event e )
        {
            sendEvent(null, QHEventType.LocalServerEvent, e);
        }
        #endregion
    }
}
