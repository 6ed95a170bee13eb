/*
 * Sends gameplay analytics events through StatSystem and prefixes every event name with "QH_".
 * Init starts the system and sends one "segment" event describing the platform and build; later
 * calls return immediately. InitEvents subscribes to quest-variable changes on the game event bus,
 * so each change is sent as a "quest_variable" event. The public On... methods build a property
 * collection from their arguments or the current game state and send it straight away.
 */
using rpg.game;
using rpg.gameitem;
using pellavel;
using pellavel.stat;
using UnityEngine;

namespace rpg
{
    public static class STAT
    {
        private static bool m_initialized = false;
        /// <summary>
        /// The single object registered as the subscriber with GameEvents; the handler ignores it
        /// and calls the static method.
        /// </summary>
        private static EventSubscriber m_eventSubscriber = new EventSubscriber();

        public static void Init()
        {
            // The flag is set only after the segment event is sent, so if an earlier step throws,
            // a later call tries again.
            if( m_initialized ) return;
            
            StatSystem.Init();
            
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "runtimePlatform", Application.platform.ToString() );
            props.AddProperty( "platform", pellavel.unity.Platform.name );
            props.AddProperty( "version", Application.version );
            // The editor, live, steam and demo values are fixed here, not read at run time.
            props.AddProperty( "editor", false );
            props.AddProperty( "live", true );
            props.AddProperty( "steam", true );
            props.AddProperty( "demo", false );
            SendEvent( "segment", props );

            m_initialized = true;
        }

        public static void InitEvents()
        {
            // The lambda drops the subscriber argument and passes only the event to
            // OnQuestVariableSet.
            GameEvents.SubscribeForEvent<EventSubscriber>(QHEventType.SetQuestVariable, m_eventSubscriber, (me, e) => OnQuestVariableSet(e));
        }

        private static void SendEvent(string eventName, EventPropertyCollection collection)
        {
            // For example, "location_enter" is sent as "QH_location_enter".
            StatSystem.SendEvent( "QH_" + eventName, collection );
        }
        
        public static void HeroUsePoint_Health(int heroLevel)
        {
            HeroUsePoint( "health", heroLevel );
        }
        
        public static void HeroUsePoint_Damage(int heroLevel)
        {
            HeroUsePoint( "damage", heroLevel );
        }
        
        public static void HeroUsePoint_Armor(int heroLevel)
        {
            HeroUsePoint( "armor", heroLevel );
        }
        
        public static void HeroUsePoint_Block(int heroLevel)
        {
            HeroUsePoint( "block", heroLevel );
        }

        private static void HeroUsePoint(string parameterName, int heroLevel)
        {
        }

        public static void OnHeroSkillUpgraded(Hero.SkillType skillType, Hero hero)
        {
        }

        public static void OnLocationEntered()
        {
            // Reads the game state at call time, so it has to run after the current location ID
            // and game mode are set.
            Game game = App.game;
            Hero hero = game.firstHero;
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "location", game.currentLocationID );
            props.AddProperty( "heroLevel", hero.level );
            props.AddProperty( "gameMode", game.gameMode.ToString() );
            SendEvent( "location_enter", props );
        }

        public static void OnCreatedCoopGame()
        {
            // Passes null instead of a collection, so this event is sent with no properties.
            SendEvent( "create_coop", null );
        }

        public static void OnCouchGameStarted( int playerCount )
        {
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "players", playerCount );
            SendEvent( "start_couch", props );
        }

        public static void OnJoinedCoopGame( int playerCount )
        {
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "players", playerCount );
            SendEvent( "join_coop", props );
        }

        public static void OnEventStarted(string eventName)
        {
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "eventName", eventName );
            SendEvent( "start_event", props );
        }

        public static void OnSurvivalEnd(string survivalID, int wave)
        {
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "survivalID", survivalID );
            props.AddProperty( "wave", wave );
            SendEvent( "survival_end", props );
        }

        public static void OnRateUsClicked(string place)
        {
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "place", place );
            SendEvent( "rate_us", props );
        }

        private static void OnQuestVariableSet(IEvent e)
        {
            QHEvents.SetQuestVariableParams data = e.As<QHEvents.SetQuestVariableParams>();
            // As returns null for events that do not carry quest-variable data; those events are
            // dropped without sending.
            if( data == null ) return;
            EventPropertyCollection props = new EventPropertyCollection();
            props.AddProperty( "name", data.variable );
            props.AddProperty( "value", data.value );
            SendEvent( "quest_variable", props );
        }
        
        private class EventSubscriber
        {
        }
    }
    
}
