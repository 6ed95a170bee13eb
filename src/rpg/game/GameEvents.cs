/*
 * Dispatches game events to subscribers, grouped by event type, through one static table.
 * Subscribers are held through weak references, so subscribing does not keep them alive. Entries
 * whose subscriber has been collected are removed the next time an event of that type is sent.
 */
using System;
using System.Collections.Generic;

namespace rpg.game
{
    public static class GameEvents
    {
        static Dictionary<QHEventType, List<Subscription>> m_subscriptions = new Dictionary<QHEventType, List<Subscription>>();

        public static void SubscribeForEvent<T>(QHEventType eventType, T subscriber, Action<T, IEvent> handler) where T : class
        {
            List<Subscription> list;
            if (!m_subscriptions.TryGetValue(eventType, out list))
            {
                list = new List<Subscription>();
                m_subscriptions[eventType] = list;
            }
            // The handler receives the subscriber as an argument, so it need not capture it. A
            // handler that does capture it keeps it alive through this list.
            list.Add(new Subscription
            {
                subscriber = new WeakReference(subscriber),
                handler = (s, e) => handler((T)s, e)
            });
        }

        /// <summary>
        /// Dispatch uses eventType only. The event's receiver field is not checked here.
        /// </summary>
        public static void SendEvent(Event e)
        {
            List<Subscription> list;
            if (!m_subscriptions.TryGetValue(e.eventType, out list))
            {
                return;
            }
            // Iterates over a copy, so collected entries can be removed mid-loop. Subscriptions
            // added by a handler are only called from the next send on.
            foreach (var s in list.ToArray())
            {
                var subscriber = s.subscriber.Target;
                if (subscriber == null)
                {
                    list.Remove(s);
                    continue;
                }
                s.handler(subscriber, e);
            }
        }

        class Subscription
        {
            public WeakReference subscriber;
            public Action<object, IEvent> handler;
        }

        public class Event : IEvent
        {
            public string receiver { get; private set; }
            public QHEventType eventType { get; private set; }
            public object data { get; private set; }

            public Event(string receiver, QHEventType eventType, object data)
            {
                this.receiver = receiver;
                this.eventType = eventType;
                this.data = data;
            }

            /// <summary>
            /// Returns null when the data is missing or is not a T.
            /// </summary>
            public T As<T>() where T : class
            {
                return data as T;
            }
        }
    }
}
