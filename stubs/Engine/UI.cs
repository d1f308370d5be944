// Stand-in for the Unity engine's UI, event and event-system modules (UnityEngine.UI,
// UnityEngine.Events, UnityEngine.EventSystems): the components' values and events as the client's
// scripts use them. Nothing is drawn or laid out by text.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = new Color(1, 1, 1, 1);

		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Image : Graphic { }

	public class Text : Graphic
	{
		public string text;
		public Font font;
		public int fontSize = 14;
	}

	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		/// <summary>
		/// All-zero colors here, unlike Unity's Selectable, which starts with
		/// ColorBlock.defaultColorBlock.
		/// </summary>
		public ColorBlock colors;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class InputField : Selectable
	{
		public UnityEvent<string> onValueChanged = new UnityEvent<string>();
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();
		string value = "";

		public string text
		{
			get => value;
			set
			{
				if (this.value == (value ?? "")) return;
				this.value = value ?? "";
				onValueChanged.Invoke(this.value);
			}
		}
	}

	public class Toggle : Selectable
	{
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		bool on;

		public bool isOn
		{
			get => on;
			set
			{
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(on);
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public float verticalNormalizedPosition;
	}

	public class Scrollbar : MonoBehaviour { }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		UnityAction calls;

		public void AddListener(UnityAction call) => calls += call;

		public void Invoke() => calls?.Invoke();
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call) => calls += call;

		public void Invoke(T0 arg0) => calls?.Invoke(arg0);
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		// Set by the host: whether the pointer is over a UI object.
		public static bool pointerOver;
		public GameObject currentSelectedGameObject;

		/// <summary>
		/// Ignores the pointer id and returns the host-set flag, unlike Unity, which asks its input
		/// module about that pointer.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId) => pointerOver;
	}
}
