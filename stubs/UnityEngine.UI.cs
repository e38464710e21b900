/*
 * Stand-in for Unity's UI modules: UnityEngine.Events (UnityEvent), UnityEngine.EventSystems
 * (EventSystem, pointer and drag events, EventTrigger) and UnityEngine.UI (Text, Image, Button,
 * InputField, layout). Nothing is drawn; sizes are worked out from text lengths and child sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners() { listeners.Clear(); }
		protected void Add(Delegate d) { listeners.Add(d); }
		protected void Remove(Delegate d) { listeners.Remove(d); }

		// Instantiate's copy: listeners on objects of the copied hierarchy point at the copy, those on
		// other objects stay, like an inspector's listeners; others (closures) are not copied.
		internal UnityEventBase CloneRemapped(Dictionary<object, object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType());
			foreach (Delegate d in listeners)
			{
				object target;
				// Listeners added at runtime whose target is an Object are copied or remapped
				// here; Unity's Instantiate copies only the persistent listeners set in the
				// inspector, not those added with AddListener.
				if (d.Target != null && map.TryGetValue(d.Target, out target))
					copy.listeners.Add(Delegate.CreateDelegate(d.GetType(), target, d.Method));
				else if (d.Target is Object)
					copy.listeners.Add(d);
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray()) a();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		void OnEnable() { current = this; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
	}

	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

	public class EventTrigger : MonoBehaviour
	{
		[Serializable]
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		internal void Fire(EventTriggerType type, BaseEventData data)
		{
			foreach (Entry e in triggers.Where(e => e.eventID == type).ToList()) e.callback.Invoke(data);
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
		public float preferredWidth { get { return (text ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f; } }
		public float preferredHeight { get { return (text ?? "").Split('\n').Length * fontSize * 1.2f; } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Type type = Type.Simple;
		public float fillAmount = 1f;
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
		public float colorMultiplier, fadeDuration;
		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
					pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
					disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1f, fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
	}

	/// <summary>
	/// Unlike Unity's Button, this one implements no pointer or submit handler, so nothing in it
	/// invokes onClick; only a direct call does.
	/// </summary>
	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		string _text = "";
		public string text
		{
			get { return _text; }
			set
			{
				string v = value ?? "";
				if (v == _text) return;
				_text = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public float preferredWidth = -1, preferredHeight = -1;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		protected IEnumerable<RectTransform> ActiveChildren()
		{
			return transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Cast<RectTransform>();
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		/// <summary>
		/// Only the children's sizeDelta heights and the spacing count here; Unity's layout group
		/// also adds padding and uses the children's preferred sizes.
		/// </summary>
		public float preferredHeight
		{
			get
			{
				var children = ActiveChildren().ToList();
				return children.Sum(c => c.sizeDelta.y) + Math.Max(0, children.Count - 1) * spacing;
			}
		}
	}
}
