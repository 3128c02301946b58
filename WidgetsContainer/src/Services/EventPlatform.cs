using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WidgetsContainer.Services
{
    /// <summary>One in-process channel: Publish hands its argument to every subscriber of this channel.</summary>
    public class EventPlatform : IEventPlatform
    {
        private readonly List<Action<object>> subscribers = new List<Action<object>>();

        public void Subscribe(Action<object> action)
        {
            lock (subscribers) subscribers.Add(action);
        }

        public void Unsubscribe(Action<object> action)
        {
            lock (subscribers) subscribers.Remove(action);
        }

        public void Publish(object args = null)
        {
            Action<object>[] targets;
            lock (subscribers) targets = subscribers.ToArray();
            foreach (Action<object> action in targets)
            {
                action(args);
            }
        }
    }

    /// <summary>Hands out the channel of a name (a channel enum or a widget's guid); one name, one channel.</summary>
    public class EventPlatformFactory : IEventPlatformFactory
    {
        private readonly ConcurrentDictionary<string, EventPlatform> channels = new ConcurrentDictionary<string, EventPlatform>();

        public IEventPlatform FetchEventPlatform(string channel)
        {
            return channels.GetOrAdd(channel ?? "", name => new EventPlatform());
        }

        public IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel)
        {
            return FetchEventPlatform(channel.ToString());
        }
    }
}
