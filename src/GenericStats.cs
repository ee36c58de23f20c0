/*
 * Provides a stat store keyed by an enum, where each value's integer indexes both statTrackers and
 * a list of observer callbacks. The constructor calls the abstract InitStatTrackers and
 * GetEventCount, so subclasses must build trackers without relying on their own constructor having
 * run. Notify updates the event's tracker, lets the subclass update extra trackers, and then calls
 * that event's observers with the new value, the delta and the extra info.
 */
using System;
using System.Collections.Generic;

namespace Reptile
{
    public abstract class GenericStats<T,A> where T : struct, IConvertible
    {
        public StatTracker[] statTrackers;
        public delegate void OnNotifyCallback(T statEvent, int updatedValue, int deltaValue, A extraInfo);
        
        protected List<List<OnNotifyCallback>> observers;

        public GenericStats()
        {
            InitStatTrackers();
            observers = new List<List<OnNotifyCallback>>();

            int eventCount = GetEventCount();
            // One observer list per event. An enum value at or above GetEventCount has no list,
            // and indexing it throws ArgumentOutOfRangeException.
            for (int i = 0; i < eventCount; i++)
            {
                observers.Add(new List<OnNotifyCallback>());
            }
        }

        public virtual void Notify(T statEvent, A extraInfo, int value = 1)
        {
            int eventIndex = Convert.ToInt32(statEvent);
            int updatedValue = UpdateStatTracker(eventIndex, value);

            UpdateAdditionalStats(statEvent, extraInfo, value);

            List<OnNotifyCallback> eventObserverList = observers[eventIndex];
            // The count is taken before the loop, so an observer registered by a callback during
            // this call is first called on the next Notify.
            int count = eventObserverList.Count;

            for (int i = 0; i < count; i++)
            {
                eventObserverList[i](statEvent, updatedValue, value, extraInfo);
            }
        }

        protected int UpdateStatTracker(int statEventIndex, int value)
        {
            return statTrackers[statEventIndex].UpdateValue(value);
        }

        public int RetrieveStatValue(T statEvent)
        {
            int eventIndex = Convert.ToInt32(statEvent);
            return statTrackers[eventIndex].ivalue;
        }

        public abstract void UpdateAdditionalStats(T statEvent, A extraInfo, int value = 1);
        public abstract void InitStatTrackers();
        public abstract int GetEventCount();

        public virtual void RegisterEvent(T statEvent, OnNotifyCallback onNotifyCallback)
        {
            int eventIndex = Convert.ToInt32(statEvent);
            List<OnNotifyCallback> eventObserverList = observers[eventIndex];

            // A delegate already present, meaning the same target and method, is not added twice,
            // so each observer is called at most once per Notify.
            if (eventObserverList.Contains(onNotifyCallback))
            {
                return;
            }

            eventObserverList.Add(onNotifyCallback);
        }

        public void UnregisterToEvent(T statEvent, OnNotifyCallback onNotifyCallback)
        {
            int eventIndex = Convert.ToInt32(statEvent);
            List<OnNotifyCallback> eventObserverList = observers[eventIndex];

            if (eventObserverList.Contains(onNotifyCallback) == false)
            {
                return;
            }

            eventObserverList.Remove(onNotifyCallback);
        }

        public void UnregisterAll()
        {
            if (observers == null)
                return;

            int observerCount = observers.Count;
            for(int i = 0; i < observerCount; i++)
                observers[i].Clear();
            // Afterwards the outer list is empty, so a later Notify, RegisterEvent or
            // UnregisterToEvent throws when indexing it.
            observers.Clear();
        }
    }
}
