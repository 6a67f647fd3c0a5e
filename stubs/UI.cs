// Stand-in for Unity's UI, event system and TextMeshPro (not the real packages): the controls keep
// their state and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
    }

    public class CanvasGroup : Behaviour
    {
        private float alphaField = 1f;

        public float alpha
        {
            get => alphaField;
            set => alphaField = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// This walks every ancestor's CanvasGroup on each call; Unity's Selectable caches the
        /// result and stops climbing at a group with ignoreParentGroups set, a flag this stub's
        /// CanvasGroup does not have.
        /// </summary>
        protected bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }

            return interactable && isActiveAndEnabled;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        /// <summary>
        /// Any click invokes onClick here, since this PointerEventData has no button field; Unity's
        /// Button ignores clicks that are not from the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Slider : Selectable
    {
        private float valueField;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float value
        {
            get => valueField;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, minValue, maxValue);
            if (clamped != valueField)
            {
                valueField = clamped;
                if (notify)
                {
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        private bool isOnField;

        public Graphic graphic { get; set; }
        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => isOnField;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable())
            {
                isOn = !isOn;
            }
        }

        private void Set(bool value, bool notify)
        {
            if (value != isOnField)
            {
                isOnField = value;
                if (notify)
                {
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        private int valueField;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Graphic placeholder { get; set; }
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        /// <summary>Clamped to the options; -1 (nothing chosen) only with a placeholder.</summary>
        public int value
        {
            get => valueField;
            set
            {
                // With no options the range is 0 to -1, and Mathf.Clamp turns any value of 0 or
                // more into -1, which is stored and announced; Unity's TMP_Dropdown leaves the
                // value unchanged in Play mode when there are no options.
                int clamped = Mathf.Clamp(value, placeholder != null ? -1 : 0, options.Count - 1);
                if (clamped != valueField)
                {
                    valueField = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }

        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }
    }

    public class TMP_InputField : Selectable
    {
        private string textField = "";

        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

        public string text
        {
            get => textField;
            set
            {
                if (value != textField)
                {
                    textField = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
