// A stand-in for Unity's engine API, not Unity itself: the events, UI, navigation agent, audio mixer
// and scene loading that the game's scripts call. Nothing is drawn, heard or path-found.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() => calls.ToList().ForEach(call => call());
    }

    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => calls.ToList().ForEach(call => call(arg0));
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Behaviour
    {
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => current;
            // This setter neither clamps the value nor skips unchanged ones, so every set fires
            // onValueChanged. Unity clamps to the slider's range and does not fire the event when
            // the value stays the same.
            set
            {
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.AI
{
    // Walks in a straight line toward its destination, speed units a second.
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, radius = 0.5f, stoppingDistance;
        public bool updatePosition = true;
        public Vector3 nextPosition;
        Vector3 destination;

        public float remainingDistance => (destination - nextPosition).magnitude;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        internal override void Placed() => nextPosition = destination = transform.position;

        internal void Move(float deltaTime)
        {
            var left = destination - nextPosition;
            float step = speed * deltaTime;
            nextPosition = left.magnitude <= step ? destination : nextPosition + left * (step / left.magnitude);
            if (updatePosition) transform.position = nextPosition;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// This always returns true and stores any name, while Unity returns false for a name the
        /// mixer doesn't expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Builds the scene that the host registered in Engine.scenes under that name.
        public static void LoadScene(string sceneName)
        {
            if (!Engine.scenes.TryGetValue(sceneName, out var build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // The new scene is built at once, inside this call, while Unity's LoadScene completes
            // the load in the next frame.
            Engine.Clear();
            build();
        }
    }
}
