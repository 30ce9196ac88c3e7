// Stand-in for FMOD Studio's Unity integration: FMODUnity.RuntimeManager and the [EventRef] attribute.
// Buses are kept by path; events and one-shots are recorded in RuntimeManager.PlayedSounds
// (what the start program shows as the sounds played).
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    // Marks a string field as holding an FMOD event path (only an inspector hint in Unity).
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();

        // Stand-in only: one entry per sound played (one-shots and started event instances), in order:
        // the event path as given (possibly empty), followed by " @ <object name>" when attached to an object.
        public static readonly List<string> PlayedSounds = new List<string>();

        // The same path gives the same bus.
        public static Bus GetBus(string path)
        {
            Bus bus;
            if (!buses.TryGetValue(path, out bus))
            {
                bus = new Bus();
                buses.Add(path, bus);
            }
            return bus;
        }

        public static EventInstance CreateInstance(string path)
        {
            return new EventInstance(path);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody = null)
        {
            instance.AttachedTransform = transform;
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            RecordPlayed(path, gameObject);
        }

        internal static void RecordPlayed(string path, GameObject attachedTo)
        {
            string entry = path;
            if (attachedTo != null)
                entry += " @ " + attachedTo.name;
            PlayedSounds.Add(entry);
        }
    }
}
