/*
 * Queues integer event ids from any thread and later dispatches them to the handlers registered
 * for each id. Handlers for one id are combined into one multicast delegate in handlerMap.
 * ProcessEvent drains the queue and invokes that delegate with the id. Only the queue is guarded
 * by a lock; handlerMap is read and changed without one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net.Sockets;

namespace mmo
{
    public class EventManager
    {
        private Queue eventQueue = new Queue();
        private Dictionary<int, InternalEventHandler> handlerMap = new Dictionary<int, InternalEventHandler>();

        public void AddEvent(int evt)
        {
            lock (eventQueue.SyncRoot)
            {
                eventQueue.Enqueue(evt);
            }
        }

        public void AddEventHandler(int evt, InternalEventHandler handler)
        {
            if (handlerMap.ContainsKey(evt))
            {
                // Adding the same handler twice makes it run twice per event.
                handlerMap[evt] += handler;
            }
            else
                handlerMap[evt] = handler;
        }

        public void RemoveEventHandler(int evt, InternalEventHandler handler)
        {
            if (handlerMap.ContainsKey(evt))
            {
                // Removing the last handler leaves a null delegate under the key, which
                // ProcessEvent checks for.
                handlerMap[evt] -= handler;
            }
        }
        public void ProcessEvent()
        {
            try
            {
                while (true)
                {
                    int evt = -1;
                    // The lock is released before the handler runs, so a handler may call
                    // AddEvent, and the new event is handled in this same drain.
                    lock (eventQueue.SyncRoot)
                    {
                        if (eventQueue.Count > 0)
                        {
                            evt = (int)eventQueue.Dequeue();
                        }
                        else
                            break;
                    }
                    // Negative ids can be queued, but they are skipped here.
                    if (evt < 0)
                        continue;

                    try
                    {
                        if (handlerMap.ContainsKey(evt))
                        {
                            if (handlerMap[evt] != null)
                                handlerMap[evt](evt);
                        }
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("HandlerEventException {0},{1}", evt, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ProcessEvent exception: " + e.Message);
            }
        }
    }
};
