using System;
using System.Collections.Generic;

namespace Puzzle.Interfaces.Infrastructure
{
    /// <summary>
    /// A queue of items (see EPDedicatedEventBase) that runs, for each item fed, the task
    /// registered for the item's type; tasks are given the item's key and value, the queue's own
    /// cache and a cache shared by all queues.
    /// </summary>
    public interface IDedicatedEventService : Puzzle.Predefine.Interfaces.Infrastructure.IMassiveEventService
    {
        IDedicatedEventService AddTask(string name, Type itemType, Action<string, object, Dictionary<string, object>, Dictionary<string, object>> task);
    }

    /// <summary>
    /// Creates, hands out and destroys the dedicated event services by id.
    /// </summary>
    public interface IDedicatedEventServiceFactory
    {
        IDedicatedEventService FetchDedicatedEventService(string id, int mode = 0);
        void DestroyDedicatedEventService(string id);
    }
}

namespace Puzzle.Predefine.Interfaces.Infrastructure
{
    /// <summary>
    /// Takes items to process in the background.
    /// </summary>
    public interface IMassiveEventService
    {
        void Feed(object item);
    }
}
