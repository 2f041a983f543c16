// The host's commands for the small components, the city camera's pinch and pan, notifications and the config upload.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using GameServer;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using TabTale;
using TabTale.CameraControl;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UTNotifications;
using Object = UnityEngine.Object;

namespace CityBuildersHost
{
	public static class Components
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Type names to types (a full name picks one of two types with the same name, e.g. the global GlobalObject).
		private static readonly CachedMapper<string, Type> _types = new CachedMapper<string, Type>(name =>
		{
			Type[] all = typeof(GameView).Assembly.GetTypes();
			return all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name && !t.IsNested);
		});

		private static readonly StringBuilder _heard = new StringBuilder();
		private static object _listenedBinder;

		public static void Register()
		{
			Commands.Add("add", Add);
			Commands.Add("set", args => Set(FindObject(args[0]), args[1], args.Skip(2)));
			Commands.Add("show", args => Describe(FindObject(args[0])));
			Commands.Add("active", args => { FindObject(args[0]).SetActive(args[1] == "on"); GameHost.Run(0f); return Describe(FindObject(args[0])); });
			Commands.Add("gui", PressButton);
			Commands.Add("gizmos", DrawGizmos);
			Commands.Add("pinch", Pinch);
			Commands.Add("pan", Pan);
			Commands.Add("notify", Notify);
			Commands.Add("upload", Upload);
			// art for the components' prefab fields: a hat whose skinned mesh is bound to a bone named Head
			Scenes.Prefab("Host/Hat", hat =>
			{
				Transform head = Scenes.Child(hat, "Head", false).transform;
				SkinnedMeshRenderer mesh = Scenes.Add<SkinnedMeshRenderer>(hat, "HatMesh", false);
				mesh.bones = new[] { head };
				mesh.sharedMesh = Quad();
			});
		}

		#region Objects and components

		// add <Type> [object] [member=value ...]: the object (made if there is none; a path A/B makes B under A) is put to
		// sleep, gets the component and its fields (as a scene gives them; a new object also blank widgets) and wakes;
		// properties and methods come after.
		private static string Add(string[] args)
		{
			Type type = _types[args[0]];
			bool named = args.Length > 1 && !args[1].Contains('=');
			string objectName = named ? args[1] : args[0];
			IEnumerable<string> values = args.Skip(named ? 2 : 1);
			if (type == typeof(CaptureCamera))
			{
				GameObject original = FindObject(objectName);
				Camera camera = original != null ? original.GetComponent<Camera>() : Camera.main;
				CaptureCamera capture = new CaptureCamera(camera);
				capture.Capture();
				return "captured into a " + capture.Texture.width + "x" + capture.Texture.height + " texture by " + Describe(FindObject(camera.name + " (Clone)"));
			}
			if (type == null || !typeof(Component).IsAssignableFrom(type))
				return "no component type " + args[0];
			GameObject go = FindObject(objectName);
			bool created = go == null, wake = created || go.activeSelf;
			if (created)
				go = CreateObject(objectName, typeof(UIBehaviour).IsAssignableFrom(type) || type.Namespace == "UnityEngine.UI");
			go.SetActive(false);
			Component component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
			string set = Assign(component, values, true);
			if (created)
				GameHost.FillBlanks(go);
			go.SetActive(wake);
			set += Assign(component, values, false);
			GameHost.Run(0f);
			return set + Describe(go);
		}

		// set <object> <Type> member=value ...: a field or property takes the value, a method is called with it.
		private static string Set(GameObject go, string typeName, IEnumerable<string> values)
		{
			Type type = _types[typeName];
			Component component = go == null || type == null ? null : go.GetComponent(type);
			if (component == null)
				return "no " + typeName + " there";
			string result = Assign(component, values, true) + Assign(component, values, false);
			GameHost.Run(0f);
			return result + Describe(go);
		}

		// Fields (serialized values) or else properties and methods; a word without '=' goes on the value before it.
		private static string Assign(Component component, IEnumerable<string> words, bool fields)
		{
			StringBuilder said = new StringBuilder();
			List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
			foreach (string word in words)
			{
				int eq = word.IndexOf('=');
				if (eq > 0)
					pairs.Add(new KeyValuePair<string, string>(word.Substring(0, eq), word.Substring(eq + 1)));
				else if (pairs.Count > 0)
					pairs[pairs.Count - 1] = new KeyValuePair<string, string>(pairs[pairs.Count - 1].Key, pairs[pairs.Count - 1].Value + " " + word);
			}
			foreach (KeyValuePair<string, string> pair in pairs)
			{
				FieldInfo field = null;
				for (Type t = component.GetType(); t != null && field == null; t = t.BaseType)
					field = t.GetField(pair.Key, Members | BindingFlags.DeclaredOnly);
				if (fields != (field != null))
					continue;
				if (field != null)
				{
					field.SetValue(component, Parse(field.FieldType, pair.Value));
					continue;
				}
				PropertyInfo property = component.GetType().GetProperty(pair.Key, Members);
				if (property != null && property.CanWrite)
				{
					property.SetValue(component, Parse(property.PropertyType, pair.Value));
					continue;
				}
				MethodInfo method = component.GetType().GetMethods(Members).FirstOrDefault(m => m.Name == pair.Key && m.GetParameters().Length > 0);
				if (method == null)
				{
					said.AppendLine(component.GetType().Name + " has no " + pair.Key);
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				object[] arguments = parameters.Select((p, i) => i == 0 ? Parse(p.ParameterType, pair.Value) : p.DefaultValue).ToArray();
				object returned = method.Invoke(component, arguments);
				said.AppendLine(pair.Key + "(" + pair.Value + ")" + (method.ReturnType == typeof(void) ? "" : " gave " + (returned as Object != null ? ((Object)returned).name : Convert.ToString(returned ?? "nothing", CultureInfo.InvariantCulture))));
			}
			return said.ToString();
		}

		private static object Parse(Type type, string text)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
			{
				float[] numbers = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				if (type == typeof(Vector2))
					return new Vector2(numbers[0], numbers[1]);
				return type == typeof(Vector3) ? (object)new Vector3(numbers[0], numbers[1], numbers[2]) : new Color(numbers[0], numbers[1], numbers[2], numbers.Length > 3 ? numbers[3] : 1f);
			}
			if (type == typeof(Mesh))
				return Quad();
			Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
			if (element != null && typeof(Object).IsAssignableFrom(element))
			{
				IList list = type.IsArray ? Array.CreateInstance(element, text.Split(',').Length) : (IList)Activator.CreateInstance(type);
				string[] names = text.Split(',');
				for (int i = 0; i < names.Length; i++)
				{
					if (type.IsArray)
						list[i] = Parse(element, names[i]);
					else
						list.Add(Parse(element, names[i]));
				}
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				// an object in the scene by name, else a Resources prefab by path
				GameObject go = FindObject(text) ?? Resources.Load<GameObject>(text);
				if (go == null || type == typeof(GameObject))
					return go;
				return type == typeof(Transform) ? go.transform : go.GetComponent(type);
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		// A live object by name or path (A/B), inactive ones too; '_' stands for a space ("Main_Camera").
		public static GameObject FindObject(string path)
		{
			Transform found = null;
			foreach (string part in path.Split('/'))
			{
				IEnumerable<Transform> candidates = found == null ? EngineHost.LiveRoots().Select(r => r.transform) : found.Cast<Transform>();
				Transform next = Search(candidates, part) ?? (found == null ? Search(candidates, part.Replace('_', ' ')) : null);
				if (next == null)
					return null;
				found = next;
			}
			return found.gameObject;
		}

		private static Transform Search(IEnumerable<Transform> roots, string name)
		{
			foreach (Transform t in roots)
			{
				if (t.name == name)
					return t;
				Transform below = Search(t.Cast<Transform>(), name);
				if (below != null)
					return below;
			}
			return null;
		}

		private static GameObject CreateObject(string path, bool ui)
		{
			int slash = path.LastIndexOf('/');
			GameObject parent = slash < 0 ? null : FindObject(path.Substring(0, slash)) ?? CreateObject(path.Substring(0, slash), ui);
			return Scenes.Child(parent, path.Substring(slash + 1), ui);
		}

		private static Mesh Quad()
		{
			Mesh mesh = new Mesh();
			mesh.name = "Quad";
			mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
			mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
			mesh.RecalculateNormals();
			return mesh;
		}

		// What the player (or a developer) sees of an object: where it is, its components with their state, its children.
		public static string Describe(GameObject go)
		{
			if (go == null)
				return "no such object";
			StringBuilder sb = new StringBuilder();
			Describe(sb, go.transform, 0);
			return sb.ToString().TrimEnd();
		}

		private static void Describe(StringBuilder sb, Transform t, int depth)
		{
			sb.Append(' ', depth * 2).Append(t.name).Append(t.gameObject.activeSelf ? "" : " [inactive]").Append(" at ").Append(t.localPosition);
			if (t.localEulerAngles != Vector3.zero)
				sb.Append(" turned ").Append(t.localEulerAngles);
			if (t.localScale != Vector3.one)
				sb.Append(" scaled ").Append(t.localScale.ToString("F3"));
			foreach (Component c in t.GetComponents<Component>().Where(c => !(c is Transform)))
			{
				sb.Append(" | ").Append(c.GetType().Name);
				string details = Details(c);
				if (!string.IsNullOrEmpty(details))
					sb.Append(' ').Append(details);
			}
			sb.AppendLine();
			foreach (Transform child in t)
				Describe(sb, child, depth + 1);
		}

		private static string Number(float f)
		{
			return f.ToString("0.###", CultureInfo.InvariantCulture);
		}

		private static string Details(Component c)
		{
			Text text = c as Text;
			if (text != null)
				return "\"" + text.text + "\" " + text.color.ColorToHex();
			if (c is TextMesh)
				return "\"" + ((TextMesh)c).text + "\"";
			AudioSource audio = c as AudioSource;
			if (audio != null)
				return (audio.clip != null ? audio.clip.name : "-") + (audio.isPlaying ? " playing" : "") + (audio.loop ? " loop" : "") + " volume " + Number(audio.volume);
			Camera camera = c as Camera;
			if (camera != null)
				return (camera.enabled ? "" : "off, ") + "field of view " + Number(camera.fieldOfView) + " (" + Number(camera.GetHorizontalFoV()) + " across)"
					+ (camera.orthographic ? ", orthographic size " + Number(camera.orthographicSize) : "") + (camera.targetTexture != null ? ", renders into a texture" : "");
			SkinnedMeshRenderer skinned = c as SkinnedMeshRenderer;
			if (skinned != null)
				return "bones " + string.Join(",", skinned.bones.Select(b => b == null ? "none" : b.parent != null ? b.parent.name + "/" + b.name : b.name));
			Renderer renderer = c as Renderer;
			if (renderer != null && renderer.sharedMaterial != null)
				return renderer.sharedMaterial.color.ColorToHex() + (renderer.sharedMaterial.HasProperty("_Alpha") ? " _Alpha " + Number(renderer.sharedMaterial.GetFloat("_Alpha")) : "");
			MeshFilter filter = c as MeshFilter;
			if (filter != null)
				return filter.sharedMesh == null ? "no mesh" : filter.sharedMesh.name + " of " + filter.sharedMesh.vertexCount + " vertices";
			Animator animator = c as Animator;
			if (animator != null && animator.GetComponent<AvatarController>() != null)
				return "Wave " + animator.GetBool("Wave") + ", Walk " + animator.GetBool("Walk");
			if (c is EventSystem)
				return "module " + (((EventSystem)c).currentInputModule == null ? "none" : ((EventSystem)c).currentInputModule.GetType().Name) + ", multitouch " + Input.multiTouchEnabled;
			CountdownLabel countdown = c as CountdownLabel;
			if (countdown != null)
				return countdown.seconds + (countdown.countdownComplete ? " complete" : "");
			if (c is CityCamera)
				return "zoom " + Number(((CityCamera)c).Zoom);
			CityCameraController cameraController = c as CityCameraController;
			if (cameraController != null)
				return cameraController.State + ", superZoomStep " + Number(cameraController.superZoomStep) + ", superZoomPoint " + Number(cameraController.superZoomPoint);
			if (c is CameraCart)
				return "at " + Number(((CameraCart)c).PositionInCurve) + " slid " + Number(((CameraCart)c).slideDistance);
			if (c is AudioManager)
				return "music " + Number(((AudioManager)c).musicVolume) + " sound " + Number(((AudioManager)c).soundVolume);
			return null;
		}

		// gui <button text>: the player presses that button of an OnGUI panel (what Unity's GUI pass does with a tap).
		private static string PressButton(string[] args)
		{
			GUI.PressedByHost = string.Join(" ", args);
			GUI.ButtonsDrawn.Clear();
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList())
			{
				MethodInfo onGui = Message(b, "OnGUI");
				if (onGui == null)
					continue;
				onGui.Invoke(b, null);
				if (GUI.PressedByHost == null)
				{
					GameHost.Run(GameHost.FrameTime);
					return "pressed on " + b.GetType().Name + "\n" + Describe(b.gameObject);
				}
			}
			GUI.PressedByHost = null;
			return "no button \"" + string.Join(" ", args) + "\" shown" + (GUI.ButtonsDrawn.Count > 0 ? "; shown: " + string.Join(" | ", GUI.ButtonsDrawn) : "");
		}

		// The message method Unity calls: declared on the component's class or on a base class (private ones too).
		private static MethodInfo Message(MonoBehaviour b, string name)
		{
			for (Type type = b.GetType(); type != null; type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(name, Members | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
					return method;
			}
			return null;
		}

		// gizmos [object]: what the editor's scene view draws for the components (OnDrawGizmos), by shape.
		private static string DrawGizmos(string[] args)
		{
			GameObject only = args.Length > 0 ? FindObject(args[0]) : null;
			StringBuilder sb = new StringBuilder();
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled && (only == null || b.transform.IsChildOf(only.transform))))
			{
				MethodInfo draw = Message(b, "OnDrawGizmos");
				if (draw == null)
					continue;
				Gizmos.Drawn.Clear();
				draw.Invoke(b, null);
				sb.Append(b.GetType().Name).Append(" on ").Append(b.name).Append(": ");
				sb.AppendLine(Gizmos.Drawn.Count == 0 ? "nothing" : string.Join("; ", Gizmos.Drawn.GroupBy(d => d.Split(' ')[0]).Select(g => g.Count() + " x " + g.First())));
			}
			Gizmos.Drawn.Clear();
			return sb.Length == 0 ? "no gizmos" : sb.ToString().TrimEnd();
		}

		#endregion

		#region The pinch and the pan of the city camera

		private static string CameraStatus()
		{
			CameraCart cart = Object.FindObjectOfType<CameraCart>();
			return cart == null ? "no camera cart" : "cart at " + Number(cart.PositionInCurve) + " slid " + Number(cart.slideDistance);
		}

		private static Touch Finger(int id, Vector2 position, TouchPhase phase)
		{
			return new Touch { fingerId = id, position = position, phase = phase, tapCount = 1 };
		}

		// pinch <spread> [x y]: the first finger on the point (the screen's middle), the second 200 pixels to its right (more
		// when closing) moves by <spread> pixels away (closer when negative) over ten frames; then both are lifted.
		private static string Pinch(string[] args)
		{
			float spread = float.Parse(args[0], CultureInfo.InvariantCulture);
			Vector2 first = args.Length > 2 ? new Vector2(float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture))
				: new Vector2(Screen.width / 2f, Screen.height / 2f);
			string before = "first finger on " + Under(first) + "; " + CameraStatus();
			float start = spread < 0f ? 200f - spread : 200f;
			for (int i = 0; i <= 10; i++)
			{
				TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
				Input.SetTouches(Finger(0, first, phase), Finger(1, first + new Vector2(start + spread * i / 10f, 0f), phase));
				GameHost.Run(GameHost.FrameTime);
			}
			Input.SetTouches();
			GameHost.Run(GameHost.FrameTime);
			return before + " -> " + CameraStatus();
		}

		// pan <dy> [x y]: one finger moved up (or down) by dy pixels from the point (the screen's middle) over ten frames,
		// then lifted.
		private static string Pan(string[] args)
		{
			float dy = float.Parse(args[0], CultureInfo.InvariantCulture);
			Vector2 middle = args.Length > 2 ? new Vector2(float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture))
				: new Vector2(Screen.width / 2f, Screen.height / 2f);
			string before = "finger on " + Under(middle) + "; " + CameraStatus();
			for (int i = 0; i <= 11; i++)
			{
				Vector2 at = middle + new Vector2(0f, dy * Math.Min(i, 10) / 10f);
				Input.SetTouches(Finger(0, at, i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved));
				GameHost.Run(GameHost.FrameTime);
			}
			Input.SetTouches();
			GameHost.Run(GameHost.FrameTime);
			return before + " -> " + CameraStatus();
		}

		private static string Under(Vector2 screenPoint)
		{
			Camera camera = Camera.main;
			if (camera == null)
				return "nothing";
			RaycastHit hit = Physics.RaycastAll(camera.ScreenPointToRay(screenPoint)).OrderBy(h => h.distance).FirstOrDefault(h => h.collider != null && h.collider.GetComponent(typeof(IScrollHandler)) != null);
			return hit.collider == null ? "nothing" : hit.collider.name;
		}

		#endregion

		#region Notifications and the config upload

		private static IInjectionBinder Binder()
		{
			return ((CrossContext)GameApplication.Instance.ModuleContainer.Get<StrangeRoot>().context).injectionBinder;
		}

		// notify init | post <id> <title> <text> | schedule <id> <seconds> <title> <text> | repeat <id> <seconds> <every> <title>
		// <text> | cancel [id] | hide [id] | badge <n> | enable on|off | fire <seconds later> | tap <id> | list
		private static string Notify(string[] args)
		{
			IInjectionBinder binder = Binder();
			INotificationService service = binder.GetInstance<INotificationService>();
			if (_listenedBinder != binder)
			{
				_listenedBinder = binder;
				binder.GetInstance<NotificationClickedSignal>().AddListener(n => _heard.AppendLine("NotificationClickedSignal: " + n.id + " \"" + n.title + "\" \"" + n.text + "\""));
				binder.GetInstance<NotificationsReceivedSignal>().AddListener(list => _heard.AppendLine("NotificationsReceivedSignal: " + string.Join(", ", list.Select(n => n.id + " \"" + n.title + "\""))));
			}
			Manager device = Manager.Instance;
			int id = args.Length > 1 && args[0] != "enable" ? int.Parse(args[1]) : 0;
			Func<int, string> rest = from => string.Join(" ", args.Skip(from));
			Func<int, DateTime> later = at => DateTime.Now.AddSeconds(double.Parse(args[at], CultureInfo.InvariantCulture));
			switch (args[0])
			{
				case "init": _heard.AppendLine("initialised: " + service.Initialize()); break;
				case "post": service.PostNotification(args[2], rest(3), id); break;
				case "schedule": service.ScheduleNotification(later(2), args[3], rest(4), id); break;
				case "repeat": service.ScheduleNotificationRepeating(later(2), int.Parse(args[3]), args[4], rest(5), id); break;
				case "cancel": if (args.Length > 1) service.CancelNotification(id); else service.CancelAllNotifications(); break;
				case "hide": if (args.Length > 1) service.HideNotification(id); else service.HideAllNotifications(); break;
				case "badge": service.SetBadge(id); break;
				case "enable": service.SetNotificationsEnabled(args[1] == "on"); break;
				case "fire": device.FireDue(later(1)); break;
				case "tap": _heard.Append(device.SimulateClick(id) ? "" : "nothing shown with id " + id + "\n"); break;
				case "list": break;
				default: return "unknown: notify " + args[0];
			}
			string heard = _heard.ToString();
			_heard.Clear();
			DateTime now = DateTime.Now;
			return heard + "enabled " + service.NotificationsEnabled() + ", initialised " + service.IsInitialised + ", badge " + service.GetBadge()
				+ "; shown: " + string.Join(", ", device.Shown.Select(n => n.id + " \"" + n.title + "\" \"" + n.text + "\""))
				+ "; scheduled: " + string.Join(", ", device.Scheduled.Select(n => n.id + " \"" + n.title + "\" in " + Math.Round((n.triggerDateTime - now).TotalSeconds) + "s"
					+ (n.intervalSeconds > 0 ? " every " + n.intervalSeconds + "s" : "")));
		}

		// upload: what the developer's upload button does: every config row goes to the server; prints what the server holds.
		private static string Upload(string[] args)
		{
			int sent = 0, refused = 0;
			Action<LogType, string> count = (type, message) =>
			{
				sent += message.StartsWith("ModelSyncService: uploaded") ? 1 : 0;
				refused += message.StartsWith("ModelSyncService: server refused") ? 1 : 0;
			};
			EngineHost.Logged += count;
			bool logToConsole = EngineHost.LogToConsole;
			EngineHost.LogToConsole = false;
			GameObject go = new GameObject("UploadConfig");
			try
			{
				go.AddComponent<CityBuildersUploadConfig>().UploadGLD();
				GameHost.Run(GameHost.FrameTime);
			}
			finally
			{
				EngineHost.Logged -= count;
				EngineHost.LogToConsole = logToConsole;
				Object.Destroy(go);
			}
			ConfigServer server = ConfigServer.Instance;
			return sent + " rows sent, " + refused + " refused; the server holds " + string.Join(", ", server.Tables.Select(t => t + " " + server.GetTable(t).Count));
		}

		#endregion
	}
}
