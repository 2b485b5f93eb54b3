/*
 * Central hub that maps event names to UnityEvents, so scripts can subscribe and fire by string
 * without holding references to each other. The first EventManager's Awake sets the static
 * instance that every call goes through; a later one removes its own component.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class EventManager : MonoBehaviour
{
    private Dictionary<string, UnityEvent> eventDictionary = new Dictionary<string, UnityEvent>();
    private static EventManager eventManager;

    public static EventManager instance
    {
        get
        {
            return eventManager;
        }
    }

    private void Awake()
    {
        if (eventManager == null)
        {
            eventManager = this;
        }
        else
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// Creates the UnityEvent on the first subscription to a name. Dereferences instance without a
    /// check, so the EventManager's Awake must run before any listener's OnEnable.
    /// </summary>
    public static void StartListening(string eventName, UnityAction listener)
    {
        UnityEvent thisEvent = null;

        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.AddListener(listener);
        }
        else
        {
            thisEvent = new UnityEvent();

            thisEvent.AddListener(listener);
            instance.eventDictionary.Add(eventName, thisEvent);
        }
    }

    public static void StopListening(string eventName, UnityAction listener)
    {
        // Lets OnDisable calls pass quietly when no manager exists.
        if (eventManager == null)
        {
            return;
        }

        UnityEvent thisEvent = null;

        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.RemoveListener(listener);
        }
    }

    public static void TriggerEvent(string eventName)
    {
        UnityEvent thisEvent = null;

        // Names with no subscriber yet are ignored; entries stay in the dictionary after all their
        // listeners are removed.
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.Invoke();
        }
    }
}
