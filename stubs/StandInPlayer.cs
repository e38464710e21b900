/*
 * Stand-in for the Unity player: keeps the objects of the scene, sends the MonoBehaviour messages
 * (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationFocus),
 * steps coroutines, and reads typed commands from standard input in place of a mouse and keyboard:
 *   click PATH | type PATH TEXT | key KEY[+KEY] | drag PATH DX DY | wait SECONDS | focus on|off | show
 * Instantiate's copy (Cloner) is here too.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class StandInPlayer
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static bool loading;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float lastFrame;
		internal static event Action frameUpdate;
		internal static GameObject pointerTarget;
		static readonly object printLock = new object();

		public static void Print(string line)
		{
			lock (printLock) { Console.Out.WriteLine(line); Console.Out.Flush(); }
		}

		internal static IEnumerable<GameObject> AllObjects() { return objects.Where(g => !g.destroyed).ToList(); }
		internal static void Register(GameObject g) { objects.Add(g); }

		static IEnumerable<GameObject> Roots() { return objects.Where(g => !g.destroyed && g.transform.parent == null).ToList(); }

		// ---- messages ----
		static MethodInfo Find(Type type, string name, int args)
		{
			string key = type.FullName + "." + name + "/" + args;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
				if (m != null) break;
			}
			methods[key] = m;
			return m;
		}

		internal static bool Call(Component c, string name, params object[] args)
		{
			MethodInfo m = Find(c.GetType(), name, args.Length);
			if (m == null) return false;
			try
			{
				object result = m.Invoke(c, args);
				if (result is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		static void Awaken(MonoBehaviour b)
		{
			if (b.awoken) return;
			b.awoken = true;
			Call(b, "Awake");
		}

		// Wakes and enables the behaviours of an object that became active, then its active children.
		static void Activate(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
			{
				var b = c as MonoBehaviour;
				if (b == null || b.destroyed || !g.activeInHierarchy) continue;
				Awaken(b);
				if (b.enabled && g.activeInHierarchy) Call(b, "OnEnable");
			}
			foreach (Transform child in g.transform.children.ToArray())
				if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
		}

		static void Deactivate(GameObject g)
		{
			foreach (Transform child in g.transform.children.ToArray())
				if (child.gameObject.activeSelf) Deactivate(child.gameObject);
			foreach (Component c in g.components.ToArray())
			{
				var b = c as MonoBehaviour;
				if (b == null || !b.awoken) continue;
				b.StopAllCoroutines();
				if (b.enabled) Call(b, "OnDisable");
			}
		}

		internal static void ActivationChanged(GameObject g, bool wasActive)
		{
			if (loading) return;
			if (!wasActive && g.activeInHierarchy) Activate(g);
			else if (wasActive && !g.activeInHierarchy) Deactivate(g);
		}

		internal static void ComponentAdded(Component c)
		{
			var b = c as MonoBehaviour;
			if (loading || b == null || !c.gameObject.activeInHierarchy) return;
			Awaken(b);
			if (b.enabled) Call(b, "OnEnable");
		}

		internal static void EnabledChanged(Behaviour c)
		{
			var b = c as MonoBehaviour;
			if (loading || b == null || !c.gameObject.activeInHierarchy) return;
			// Disabling a behaviour stops its coroutines here, unlike Unity, where coroutines keep
			// running when a MonoBehaviour is disabled and stop only when its object is
			// deactivated or it is destroyed.
			if (c.enabled) { Awaken(b); Call(b, "OnEnable"); }
			else { b.StopAllCoroutines(); Call(b, "OnDisable"); }
		}

		// A woken behaviour being destroyed gets OnDisable if it was running, then OnDestroy.
		static void TearDown(MonoBehaviour b, bool wasActive)
		{
			if (!b.awoken) return;
			if (wasActive && b.enabled) Call(b, "OnDisable");
			b.StopAllCoroutines();
			Call(b, "OnDestroy");
		}

		internal static void DestroyLater(Object o) { if (o) lock (toDestroy) toDestroy.Add(o); }

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			var g = o as GameObject;
			if (g == null)
			{
				var c = (Component)o;
				// A Transform given to Destroy is skipped silently here, whereas Unity logs an
				// error that the Transform of an object can't be destroyed.
				if (c is Transform) return;
				if (c is MonoBehaviour) TearDown((MonoBehaviour)c, c.gameObject.activeInHierarchy);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
			bool wasActive = g.activeInHierarchy;
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray()) TearDown(b, wasActive);
			g.transform.SetParent(null);
			g.destroyed = true;
			foreach (Component c in g.components) c.destroyed = true;
			objects.Remove(g);
		}

		// ---- the scene ----
		// Runs the builder with Awake held back, then wakes the active objects as a scene load does.
		public static void LoadScene(Action build)
		{
			loading = true;
			try { build(); }
			finally { loading = false; }
			foreach (GameObject root in Roots())
				if (root.activeInHierarchy) Activate(root);
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			return objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>()
				.Where(b => b.enabled && !b.destroyed).ToList();
		}

		static void Each(string message, params object[] args)
		{
			foreach (MonoBehaviour b in ActiveBehaviours())
				if (b.isActiveAndEnabled && !b.destroyed) Call(b, message, args);
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (MonoBehaviour b in objects.Where(g => !g.destroyed).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
				foreach (Coroutine co in b.coroutines.ToList())
					if (!co.stopped && !co.finished && co.Ready(endOfFrame)) co.Step();
		}

		// One frame of the player loop.
		public static void Frame()
		{
			float now = (float)clock.Elapsed.TotalSeconds;
			Time.deltaTime = Math.Min(now - lastFrame, 0.333f);
			Time.time += Time.deltaTime;
			lastFrame = now;

			foreach (MonoBehaviour b in ActiveBehaviours())
				if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
			Each("Update");
			StepCoroutines(false);
			if (frameUpdate != null) frameUpdate();
			Each("LateUpdate");
			// OnGUI is called only once for each key pressed this frame, with a KeyDown event;
			// Unity also calls it with Layout and Repaint events every frame, and the Repaint
			// event set below is never delivered.
			foreach (KeyCode k in Input.down.ToList())
			{
				Event.current = new Event { type = EventType.KeyDown, keyCode = k };
				Each("OnGUI");
			}
			Event.current = new Event { type = EventType.Repaint };
			StepCoroutines(true);
			List<Object> doomed;
			lock (toDestroy) { doomed = toDestroy.ToList(); toDestroy.Clear(); }
			foreach (Object o in doomed) DestroyNow(o);

			foreach (KeyCode k in Input.up) Input.held.Remove(k);
			Input.up.Clear();
			foreach (KeyCode k in Input.down) Input.up.Add(k);
			Input.down.Clear();
		}

		// Plays frames about 30 times a second, taking one typed command a frame, until the input
		// ends or the application quits.
		public static int Run(TextReader input)
		{
			var lines = new BlockingCollection<string>();
			var reader = new Thread(() =>
			{
				string l;
				while ((l = input.ReadLine()) != null) lines.Add(l);
				lines.CompleteAdding();
			}) { IsBackground = true };
			reader.Start();
			Frame();
			double waitUntil = 0;
			// When this loop ends, objects are torn down without an OnApplicationQuit message
			// first, which Unity's player sends before quitting.
			while (!Application.quitting)
			{
				double start = clock.Elapsed.TotalSeconds;
				if (start >= waitUntil)
				{
					string line;
					if (lines.TryTake(out line))
					{
						double seconds = Command(line.Trim());
						waitUntil = clock.Elapsed.TotalSeconds + seconds;
					}
					else if (lines.IsCompleted) break;
				}
				Frame();
				int rest = (int)((1.0 / 30 - (clock.Elapsed.TotalSeconds - start)) * 1000);
				if (rest > 0) Thread.Sleep(rest);
			}
			// The player shuts down: every object is disabled and destroyed.
			foreach (GameObject root in Roots()) DestroyNow(root);
			return 0;
		}

		// ---- typed commands ----
		public static GameObject FindPath(string path)
		{
			// Like Transform.Find, but where siblings share a name the active one is taken, as a click would.
			string[] parts = path.Split('/');
			GameObject g = Roots().FirstOrDefault(r => r.name == parts[0]);
			foreach (string part in parts.Skip(1))
			{
				if (g == null) return null;
				g = g.transform.children.Where(c => c.gameObject.name == part && !c.destroyed).Select(c => c.gameObject)
					.OrderBy(c => c.activeSelf ? 0 : 1).FirstOrDefault();
			}
			return g;
		}

		static bool Interactable(GameObject g)
		{
			var s = g.GetComponent<Selectable>();
			if (s != null && !s.interactable) return false;
			for (Transform t = g.transform; t != null; t = t.parent)
			{
				var cg = t.gameObject.GetComponent<CanvasGroup>();
				if (cg != null && (!cg.interactable || !cg.blocksRaycasts)) return false;
			}
			return true;
		}

		// Carries out one command; returns the seconds to wait before the next one.
		public static double Command(string line)
		{
			if (line == "" || line.StartsWith("#")) return 0;
			string[] words = line.Split(new[] { ' ' }, 2);
			string arg = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0])
			{
				case "wait":
					return double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
				case "show":
					Print(Show());
					return 0;
				case "focus":
					Each("OnApplicationFocus", arg == "on");
					return 0;
				case "key":
					foreach (string k in arg.Split('+'))
					{
						KeyCode code = (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true);
						Input.down.Add(code);
						Input.held.Add(code);
					}
					return 0;
			}
			string path = arg;
			string rest = "";
			if (words[0] != "click")
			{
				int space = arg.IndexOf(' ');
				path = space < 0 ? arg : arg.Substring(0, space);
				rest = space < 0 ? "" : arg.Substring(space + 1);
			}
			GameObject g = FindPath(path);
			try { Act(words[0], path, rest, g); }
			catch (Exception e) { Debug.LogException(e); }
			return 0;
		}

		// What the mouse or keyboard does to the object g; exceptions are logged as Unity does.
		static void Act(string command, string path, string rest, GameObject g)
		{
			if (g == null || !g.activeInHierarchy)
			{
				Print(command + ": no active object at " + path);
				return;
			}
			if (!Interactable(g))
			{
				Print(command + ": " + path + " is not interactable");
				return;
			}
			switch (command)
			{
				// A click reaches only the IPointerClickHandler components on the named object
				// itself, with no raycast or bubbling to parents as in Unity's EventSystem, and
				// onClick is invoked directly because Button here handles no pointer event itself.
				case "click":
					pointerTarget = g;
					var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
					foreach (IPointerClickHandler h in g.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
					var button = g.GetComponent<Button>();
					if (button != null) button.onClick.Invoke();
					break;
				case "type":
					var field = g.GetComponent<InputField>();
					// The whole text is set in one assignment, so onValueChanged fires once with
					// the full string, not once per typed character as in Unity.
					if (field != null) field.text = rest;
					break;
				// Only EventTrigger entries hear the drag, as BeginDrag, one Drag and EndDrag;
				// Unity would also send PointerDown and the drag handler interfaces, and only
				// after the pointer passes the drag threshold.
				case "drag":
					string[] d = rest.Split(' ');
					var trigger = g.GetComponent<EventTrigger>();
					if (trigger == null) break;
					var eventData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
					trigger.Fire(EventTriggerType.BeginDrag, eventData);
					Input.mousePosition += new Vector3(float.Parse(d[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(d[1], System.Globalization.CultureInfo.InvariantCulture), 0);
					eventData.position = Input.mousePosition;
					trigger.Fire(EventTriggerType.Drag, eventData);
					trigger.Fire(EventTriggerType.EndDrag, eventData);
					break;
				default:
					Print("unknown command: " + command);
					break;
			}
		}

		// Every active text, button, input field, progress fill, sprite and plain coloured image, by object path.
		public static string Show()
		{
			var lines = new List<string> { "--- screen ---" };
			foreach (GameObject root in Roots()) ShowObject(root, lines);
			lines.Add("---");
			return string.Join("\n", lines);
		}

		static string Quote(string s) { return "\"" + (s ?? "").Replace("\n", "\\n") + "\""; }

		static void ShowObject(GameObject g, List<string> lines)
		{
			if (!g.activeSelf) return;
			var group = g.GetComponent<CanvasGroup>();
			if (group != null && group.alpha == 0) return;
			string path = g.transform.path;
			foreach (Component c in g.components)
			{
				if (c is Text && ((Text)c).text != "") lines.Add(path + ": " + Quote(((Text)c).text));
				else if (c is TMPro.TMP_Text && ((TMPro.TMP_Text)c).text != "") lines.Add(path + ": " + Quote(((TMPro.TMP_Text)c).text));
				else if (c is InputField) lines.Add(path + " [input " + Quote(((InputField)c).text) + "]");
				else if (c is Button) lines.Add(path + (Interactable(g) ? " [button]" : " [button, disabled]"));
				else if (c is Image && ((Image)c).type == Image.Type.Filled) lines.Add(path + " [fill " + Math.Round(((Image)c).fillAmount * 100) + "%]");
				else if (c is Image && ((Image)c).sprite != null) lines.Add(path + " [sprite " + ((Image)c).sprite.name + "]");
				else if (c is Image && !((Color32)((Image)c).color).Equals((Color32)Color.white)) lines.Add(path + " [colour " + ((Image)c).color + "]");
			}
			foreach (Transform child in g.transform.children.ToList()) ShowObject(child.gameObject, lines);
		}
	}

	// Instantiate's copy: the hierarchy, its components and their serialized fields, with references
	// into the original hierarchy pointed at the copy and lists copied.
	static class Cloner
	{
		internal static GameObject Clone(GameObject source, Transform parent)
		{
			var map = new Dictionary<object, object>();
			GameObject copy = CopyObjects(source, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
				else if (pair.Key is RectTransform)
				{
					var from = (RectTransform)pair.Key;
					var to = (RectTransform)pair.Value;
					to.localPosition = from.localPosition;
					to.sizeDelta = from.sizeDelta; to.anchoredPosition = from.anchoredPosition; to.pivot = from.pivot;
				}
			copy.transform.SetParent(parent, false);
			copy.SetActive(source.activeSelf);
			return copy;
		}

		// Builds the copy held inactive, so nothing in it wakes before its fields are set.
		static GameObject CopyObjects(GameObject source, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name);
			copy.SetActiveRaw(false);
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CopyObjects(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
				childCopy.SetActiveRaw(child.gameObject.activeSelf);
			}
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			object mapped;
			if (map.TryGetValue(value, out mapped)) return mapped;
			Type type = value.GetType();
			// Delegates are shared with the copy, whereas Unity does not serialize delegate
			// fields, so its clone keeps the field's initial value.
			if (value is Object || type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
			if (value is UnityEventBase) return ((UnityEventBase)value).CloneRemapped(map);
			if (value is IList && type.IsGenericType)
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(CopyValue(item, map));
				return list;
			}
			if (type.IsArray)
			{
				var array = (Array)((Array)value).Clone();
				for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(array.GetValue(i), map), i);
				return array;
			}
			if (type.IsSerializable && type.IsClass)
			{
				object copy = Activator.CreateInstance(type, true);
				// Only public fields of a serializable class are copied, whereas Unity also copies
				// its private fields marked SerializeField.
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
					f.SetValue(copy, CopyValue(f.GetValue(value), map));
				return copy;
			}
			return value;
		}
	}
}
