// Stand-in for FMOD Studio's Unity integration: the FMOD.Studio types the game uses
// (EventInstance, ParameterInstance, Bus) and the FMOD.RESULT their calls return.
// Nothing is heard; every value is kept so that the game and the screen can read it back.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    // The result of every FMOD call. The stand-in never fails, so only OK is returned.
    public enum RESULT
    {
        OK,
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        IMMEDIATE,
    }

    // A mixer bus: keeps its fader level (starts at 1) and its mute (starts off).
    public class Bus
    {
        float faderLevel = 1f;
        bool mute;

        internal Bus()
        {
        }

        public RESULT getFaderLevel(out float volume)
        {
            volume = faderLevel;
            return RESULT.OK;
        }

        public RESULT setFaderLevel(float volume)
        {
            faderLevel = volume;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            mute = this.mute;
            return RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            this.mute = mute;
            return RESULT.OK;
        }
    }

    // A parameter of an event instance: keeps the value set on it (starts at 0).
    public class ParameterInstance
    {
        float value;

        internal ParameterInstance()
        {
        }

        public RESULT getValue(out float value)
        {
            value = this.value;
            return RESULT.OK;
        }

        public RESULT setValue(float value)
        {
            this.value = value;
            return RESULT.OK;
        }
    }

    // An instance of an event, made by RuntimeManager.CreateInstance.
    public class EventInstance
    {
        readonly Dictionary<string, ParameterInstance> parameters = new Dictionary<string, ParameterInstance>();

        internal EventInstance(string path)
        {
            Path = path;
        }

        // Stand-in only: the event path the instance was created from (as given, possibly empty).
        public string Path { get; }

        // Stand-in only: whether start() has been called since the last stop().
        public bool Started { get; private set; }

        // Stand-in only: what RuntimeManager.AttachInstanceToGameObject attached the instance to (null if nothing).
        public Transform AttachedTransform { get; internal set; }

        // The same name gives the same parameter, so a value set through one is read through the other.
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            if (!parameters.TryGetValue(name, out instance))
            {
                instance = new ParameterInstance();
                parameters.Add(name, instance);
            }
            return RESULT.OK;
        }

        // Starts the event and records it among the sounds played.
        public RESULT start()
        {
            Started = true;
            FMODUnity.RuntimeManager.RecordPlayed(Path, AttachedTransform != null ? AttachedTransform.gameObject : null);
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            Started = false;
            return RESULT.OK;
        }

        // Nothing is held by the stand-in, so there is nothing to free.
        public RESULT release()
        {
            return RESULT.OK;
        }
    }
}
