/*
 * Maps each Events value to a UnityEvent so code can subscribe, unsubscribe and fire by enum value
 * without holding references to each other. The static instance property finds the EventManager in
 * the scene on first use and initializes its dictionary; StartListening, StopListening and
 * TriggerEvent all go through it. A UnityEvent is created the first time anyone listens to that
 * event, so triggering an event with no subscribers does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public enum Events
{
    LevelLoaded,
    LevelFinished,
    LevelFailed,
    PuzzleEntered,
    PuzzleExit,
    LevelEntered,
    LevelExited,
    SurveyFinished,
    FPSDrop
};

public class EventManager : MonoBehaviour
{
    private System.Collections.Generic.Dictionary<Events, UnityEvent> eventDictionary;

    private static EventManager eventManager;

    public static EventManager instance
    {
        get
        {
            // Unity's bool conversion also treats a destroyed component as missing, so the scene
            // is searched again after the cached one is destroyed.
            if (!eventManager)
            {
                eventManager = FindObjectOfType(typeof(EventManager)) as EventManager;

                // When none is found the error is logged and null is returned, so the caller then
                // fails on the null reference.
                if (!eventManager)
                {
                    Debug.LogError("There needs to be one active EventManger script on a GameObject in your scene.");
                }
                else
                {
                    eventManager.Init();
                }
            }

            return eventManager;
        }
    }

    void Init()
    {
        // Keeps an existing dictionary so its listeners survive a repeated Init.
        if (eventDictionary == null)
        {
            eventDictionary = new System.Collections.Generic.Dictionary<Events, UnityEvent>();
        }
    }

    public static void StartListening(Events eventName, UnityAction listener)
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

    public static void StopListening(Events eventName, UnityAction listener)
    {
        // Uses the cached field instead of instance so that unsubscribing when no manager has been
        // found returns quietly rather than searching the scene and logging an error.
        if (eventManager == null) return;

        UnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.RemoveListener(listener);
        }
    }

    public static void TriggerEvent(Events eventName)
    {
        UnityEvent thisEvent = null;
        // Events with no dictionary entry are ignored.
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.Invoke();
        }
    }
}
