// Stand-in for Unity's UI, event system and TextMeshPro (not the real packages): the widgets keep
// the values that src/ reads and writes; clicks come from the host in example/.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(l => l());
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => listeners.ForEach(l => l(arg0));
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Button : Component
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Component
    {
        /// <summary>
        /// Setting value is a plain store here. Unity's Slider clamps it to its minValue to
        /// maxValue range and raises onValueChanged when it changes.
        /// </summary>
        public float value { get; set; }
    }

    public class Scrollbar : Component
    {
        public float value { get; set; }
        public float size { get; set; }
    }

    public class Text : Component
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class EventSystem : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button { get; set; }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public enum EventTriggerType { PointerClick = 4 }

    /// <summary>Runs its PointerClick entries when it is clicked.</summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; } = new List<Entry>();

        public void OnPointerClick(PointerEventData eventData) =>
            triggers.FindAll(t => t.eventID == EventTriggerType.PointerClick).ForEach(t => t.callback.Invoke(eventData));
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : Component
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Component
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Component
    {
        /// <summary>
        /// Setting value is a plain store here. Unity's TMP_Dropdown clamps it to the indices of
        /// its options and raises onValueChanged when it changes.
        /// </summary>
        public int value { get; set; }
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
