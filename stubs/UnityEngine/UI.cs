// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events), its event system
// (UnityEngine.EventSystems) and TextMesh Pro (TMPro): graphics and texts that hold their values,
// buttons that invoke their click event when live, and the pointer events the host sends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        internal UnityEventBase Clone()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = new List<Delegate>(listeners);
            return copy;
        }
    }

    /// <summary>
    /// Invokes a copy of its listeners, so a listener may add or remove listeners.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToList())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>
    /// Sends the host's presses on UI objects to their pointer handlers.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        public GameObject currentSelectedGameObject;
        private bool pointerOnUI;

        public static EventSystem current => PlayerLoop.FindObjectOfType<EventSystem>();

        public bool IsPointerOverGameObject() => pointerOnUI;

        /// <summary>
        /// Pointer down on the object, the held frames, pointer up, then the click. An object
        /// that is not shown takes no press.
        /// </summary>
        public void Press(GameObject target, Action whileHeld)
        {
            if (!target.activeInHierarchy)
                return;
            var data = new PointerEventData(this);
            pointerOnUI = true;
            foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>())
                handler.OnPointerDown(data);
            whileHeld();
            foreach (IPointerUpHandler handler in target.GetComponents<IPointerUpHandler>())
                handler.OnPointerUp(data);
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
                handler.OnPointerClick(data);
            pointerOnUI = false;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
                onClick.Invoke();
        }

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public class Slider : Selectable
    {
        public float value;
        public RectTransform fillRect;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public bool horizontal = true;
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center = 514
    }

    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36;
        public float fontSizeMin;
        public float fontSizeMax;
        public bool enableAutoSizing;
        public bool autoSizeTextContainer;
        public TextAlignmentOptions alignment;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
