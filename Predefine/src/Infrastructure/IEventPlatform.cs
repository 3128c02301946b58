using System;
using Puzzle.Predefine.Enum;

namespace Puzzle.Interfaces.Infrastructure
{
    /// <summary>
    /// One publish/subscribe channel of the widget platform: Publish hands its argument to every
    /// subscriber of the same channel.
    /// </summary>
    public interface IEventPlatform
    {
        void Subscribe(Action<object> action);
        void Unsubscribe(Action<object> action);
        void Publish(object args = null);
    }

    /// <summary>
    /// Hands out the channel of a given name; the same name always gives the same channel.
    /// </summary>
    public interface IEventPlatformFactory
    {
        IEventPlatform FetchEventPlatform(string channel);
        IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel);
    }
}
