// A stand-in for Unity's UI, TextMeshPro, event and scene packages: only what the game's scripts and a host call.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction _calls = delegate { };
        public void AddListener(UnityAction call) => _calls += call;
        public void Invoke() => _calls();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _calls = delegate { };
        public void AddListener(UnityAction<T0> call) => _calls += call;
        public void Invoke(T0 arg0) => _calls(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new();
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerDown
    }

    public class BaseEventData;

    public class PointerEventData : BaseEventData
    {
        public List<GameObject> hovered = new();
    }

    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers = new();

        public class TriggerEvent : UnityEvent<BaseEventData>;

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == EventTriggerType.PointerDown)
                    entry.callback.Invoke(eventData);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Drops the scene's objects and builds scene i with the builder the host registered in Engine.Scenes.
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.Roots.Clear();
            // Loading is immediate here, and the old objects are only dropped from the roots, not
            // destroyed; Unity loads the scene in the next frame and destroys the old objects,
            // which then compare equal to null.
            Engine.Scenes[sceneBuildIndex]();
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}
