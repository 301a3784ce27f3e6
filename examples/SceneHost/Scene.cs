/*
 * Stands in for a Unity scene without the engine: it makes one GameObject per scene type and fills
 * every empty [SerializeField] field by reflection. A field gets a shared object (a loaded JSON
 * asset or another scene component), the one hidden waiting panel, or a new child object named
 * after the field. The constructor builds and wires everything; Start then invokes each
 * MonoBehaviour's Start through the main-thread context, and RunCommands turns console lines into
 * typing, clicks and dropdown choices on objects found by slash path. Only objects that are active
 * and not behind a zero-alpha CanvasGroup can be acted on, and exceptions are printed by Report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AWS.Core;
using Newtonsoft.Json.Linq;
using Spark;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SceneHost
{
	/// <summary>
	/// The host's part that Unity and the scene file play for this app: builds the scene, loads the
	/// assets, calls Start and relays a person's typed commands on the main thread.
	/// </summary>
	public sealed class Scene
	{
		// One object per component; a serialized field of one of these types points at that object.
		private static readonly Type[] SceneTypes =
		{
			typeof(LoginManager), typeof(LambdaRequestManager), typeof(ErrorWarningPopup), typeof(UserManager),
			typeof(SignUpManager), typeof(UserEditorManager), typeof(UserTitleManager), typeof(PDFDataManager),
			typeof(PDFGeneratorSystem), typeof(UserTittleView), typeof(UserTittleClientView)
		};

		// The 21 title fields that PDFDataManager.CreatPDFInfo reads, in the enum's order.
		private static readonly InputFieldType[] TitleFields = Enum.GetValues<InputFieldType>()
			.Where(t => t == InputFieldType.Name || t > InputFieldType.Password).ToArray();

		/// <summary>
		/// For a List&lt;InputFieldController&gt; field, Resolve builds one input field per entry
		/// here, in this order; an owner type missing from this map makes Resolve throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<Type, InputFieldType[]> InputFieldLists = new Dictionary<Type, InputFieldType[]>
		{
			[typeof(LoginManager)] = new[] { InputFieldType.Email, InputFieldType.Password },
			[typeof(SignUpManager)] = new[] { InputFieldType.Name, InputFieldType.Email, InputFieldType.Phone, InputFieldType.Password },
			[typeof(PDFDataManager)] = TitleFields,
			[typeof(UserTittleView)] = TitleFields
		};

		/// <summary>
		/// Children made for these field names start inactive, so show skips them and Interact
		/// reports them as not on screen until the app activates them.
		/// </summary>
		private static readonly string[] StartInactive = { "_attachButton", "_statusObject", "_enableImage" };

		private static readonly Dictionary<Type, string> AssetFiles = new Dictionary<Type, string>
		{
			[typeof(AwsBuildConfig)] = "BuildConfig.json",
			[typeof(FormErrorMessageData)] = "FormErrorMessageData.json",
			[typeof(InputFieldErrorMessageData)] = "InputFieldErrorMessageData.json"
		};

		private readonly List<GameObject> _roots = new List<GameObject>();
		private readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();
		private readonly CanvasGroup _waitingPanel;
		private readonly MainThreadContext _mainThread = new MainThreadContext();

		public Scene()
		{
			foreach (KeyValuePair<Type, string> asset in AssetFiles)
			{
				_shared[asset.Key] = LoadAsset(asset.Key, asset.Value);
			}
			// All scene components exist before any is wired, so a field whose type comes later in
			// SceneTypes still resolves to the shared object.
			foreach (Type type in SceneTypes)
			{
				var gameObject = new GameObject(type.Name);
				_roots.Add(gameObject);
				_shared[type] = gameObject.AddComponent(type);
			}
			var waiting = new GameObject("WaitingPanel");
			_waitingPanel = Hidden(waiting.AddComponent<CanvasGroup>());
			foreach (Type type in SceneTypes)
			{
				Wire((Component)_shared[type]);
			}
			_roots.Add(waiting);
			// Relies on the Password child made while LoginManager was wired; if there is none,
			// Find gives null and AddComponent throws NullReferenceException.
			Wire(Find("LoginManager/Password").AddComponent<ShowPasswordButton>());
		}

		/// <summary>
		/// Calls Start on every scene component that has one, as Unity does.
		/// </summary>
		public void Start()
		{
			// The list is taken before any Start runs, so objects that a Start creates are not
			// started in this pass.
			foreach (Component component in _roots.SelectMany(Descendants).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList())
			{
				MethodInfo start = component.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (start != null)
					_mainThread.Run(() => start.Invoke(component, null), Report);
			}
		}

		/// <summary>
		/// Reads commands from standard input until quit or its end; file dialogs read their line
		/// after the command.
		/// </summary>
		public void RunCommands()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null && Execute(line))
			{
			}
		}

		public bool Execute(string line)
		{
			// At most three parts, so the text may hold spaces: "type A/B two words" gives path
			// A/B and text "two words". A blank line gives the empty command.
			string[] words = line.Trim().Split(' ', 3);
			string path = words.Length > 1 ? words[1] : "";
			string argument = words.Length > 2 ? words[2] : "";
			switch (words[0])
			{
				case "type":
					Interact<TMP_InputField>(path, input =>
					{
						input.text = argument;
						input.onDeselect.Invoke(input.text);
					});
					break;
				case "click":
					Interact<Button>(path, button => button.onClick.Invoke());
					break;
				case "choose":
					Interact<TMP_Dropdown>(path, dropdown => dropdown.value = int.Parse(argument));
					break;
				case "show":
					foreach (GameObject root in _roots)
						Show(root, root.name);
					break;
				case "quit":
					return false;
				case "":
					break;
				default:
					Console.WriteLine("Commands: type PATH TEXT | click PATH | choose PATH INDEX | show | quit");
					break;
			}
			return true;
		}

		/// <summary>
		/// Finds an object by its names joined with '/', rows by their position from 1.
		/// </summary>
		public GameObject Find(string path)
		{
			string[] names = path.Split('/');
			// A numeric segment picks a child by its 1-based position, so A/2 is A's second child
			// and a child whose name is all digits cannot be reached by name. An unknown name or
			// an out-of-range position gives null.
			Transform current = _roots.Find(r => r.name == names[0])?.transform;
			foreach (string name in names.Skip(1))
			{
				if (current == null)
					return null;
				List<Transform> children = Enumerable.Range(0, current.childCount).Select(current.GetChild).ToList();
				current = int.TryParse(name, out int row)
					? children.ElementAtOrDefault(row - 1)
					: children.Find(c => c.gameObject.name == name);
			}
			return current?.gameObject;
		}

		public bool IsOnScreen(GameObject gameObject)
		{
			Transform top = gameObject.transform;
			// Climbs to the topmost ancestor and fails on any inactive object or zero-alpha
			// CanvasGroup along the way. The top must be one of the roots, so an unparented Prefab
			// object is never on screen.
			for (Transform t = top; t != null; top = t, t = t.parent)
			{
				if (!t.gameObject.activeSelf || t.gameObject.GetComponent<CanvasGroup>()?.alpha == 0)
					return false;
			}
			return _roots.Contains(top.gameObject);
		}

		private void Interact<T>(string path, Action<T> action) where T : Component
		{
			GameObject target = Find(path);
			if (target?.GetComponent<T>() == null)
				Console.WriteLine($"No {typeof(T).Name} at {path}");
			else if (!IsOnScreen(target))
				Console.WriteLine($"{path} is not on screen");
			else
				_mainThread.Run(() => action(target.GetComponent<T>()), Report);
		}

		private void Show(GameObject gameObject, string path)
		{
			if (!gameObject.activeSelf || gameObject.GetComponent<CanvasGroup>()?.alpha == 0)
				return;
			// Password input is masked, so "abc" shows as [***]. An empty label prints nothing,
			// and so does an object with other components but none of these, though its children
			// are still visited. A bare object with only a Transform and no children prints its
			// path alone.
			string text = gameObject.GetComponent<TMP_InputField>() is TMP_InputField input
				? $" [{(input.contentType == TMP_InputField.ContentType.Password ? new string('*', input.text.Length) : input.text)}]"
				: gameObject.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown ? $" <{dropdown.captionText.text}>"
				: gameObject.GetComponent<TMP_Text>() is TMP_Text label ? (label.text == "" ? null : ": " + label.text)
				: gameObject.GetComponent<Button>() != null ? " (button)"
				: gameObject.GetComponents<Component>().Length == 1 && gameObject.transform.childCount == 0 ? "" : null;
			if (text != null)
				Console.WriteLine(path + text);
			for (int i = 0; i < gameObject.transform.childCount; i++)
			{
				GameObject child = gameObject.transform.GetChild(i).gameObject;
				// Cloned children are named by their 1-based position, the form that Find accepts.
				Show(child, path + "/" + (child.name.EndsWith("(Clone)") ? (i + 1).ToString() : child.name));
			}
		}

		private static void Report(Exception e)
		{
			// Start's calls go through MethodInfo.Invoke, which wraps the thrown exception in
			// TargetInvocationException; the inner exception is printed instead.
			e = (e as TargetInvocationException)?.InnerException ?? e;
			Console.WriteLine($"{e.GetType().FullName}: {e.Message}\n{e.StackTrace}");
		}

		/// <summary>
		/// Fills each serialized field of the component that is still empty.
		/// </summary>
		private void Wire(Component owner)
		{
			for (Type type = owner.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					// Only null fields are filled, so fields set before Wire, such as the input
					// fields ChangePopup assigns, are kept. Value-type fields are never null and
					// are never filled.
					if (field.IsDefined(typeof(SerializeField)) && field.GetValue(owner) == null)
						field.SetValue(owner, Resolve(owner, field));
				}
			}
		}

		private object Resolve(Component owner, FieldInfo field)
		{
			Type type = field.FieldType;
			if (_shared.TryGetValue(type, out object shared))
				return shared;
			if (field.Name == "_waitingPanel" || field.Name == "_waitingCanvasGroup")
				return _waitingPanel;
			if (field.Name == "_canvasGroup")
				return Hidden(owner.gameObject.AddComponent<CanvasGroup>());
			// An owner that carries its own TMP_InputField, as the objects built by InputField do,
			// gets that one.
			if (type == typeof(TMP_InputField) && owner.gameObject.GetComponent<TMP_InputField>() is TMP_InputField own)
				return own;
			if (type == typeof(List<InputFieldController>))
				return InputFieldLists[owner.GetType()].Select(t => InputField(owner.transform, t.ToString(), t)).ToList();
			if (type == typeof(List<ChangeUserParameterPopup>))
				return Enum.GetValues<ChangeUserParameterType>().Select(t => ChangePopup(owner.transform, t)).ToList();

			var child = new GameObject(field.Name);
			child.SetActive(!StartInactive.Contains(field.Name));
			// Prefab fields stay unparented, outside every root, so Find, show and Start never
			// reach them. _archiveContent goes under the owner's _attachCanvasGroup, which must
			// already be filled or this line throws NullReferenceException.
			if (!field.Name.EndsWith("Prefab"))
				child.transform.SetParent(field.Name == "_archiveContent" ? ((Component)Get(owner, "_attachCanvasGroup")).transform : owner.transform);
			if (type == typeof(GameObject))
				return child;
			if (type == typeof(Transform))
				return child.transform;
			Component component = child.AddComponent(type);
			if (component is CanvasGroup group)
				Hidden(group);
			// Only components from the app's Spark namespace are wired in turn; library components
			// such as Button keep their defaults.
			if (type.Namespace == nameof(Spark))
				Wire(component);
			return component;
		}

		private InputFieldController InputField(Transform parent, string name, InputFieldType type)
		{
			var gameObject = new GameObject(name);
			gameObject.transform.SetParent(parent);
			gameObject.AddComponent<TMP_InputField>().contentType = type == InputFieldType.Password
				? TMP_InputField.ContentType.Password
				: TMP_InputField.ContentType.Standard;
			var controller = gameObject.AddComponent<InputFieldController>();
			Set(controller, "_type", type);
			Wire(controller);
			return controller;
		}

		private ChangeUserParameterPopup ChangePopup(Transform parent, ChangeUserParameterType type)
		{
			var gameObject = new GameObject(type.ToString());
			gameObject.transform.SetParent(parent);
			var popup = gameObject.AddComponent<ChangeUserParameterPopup>();
			Set(popup, "_type", type);
			Set(popup, "_oldInputField", InputField(gameObject.transform, "_oldInputField", InputFieldType.Common));
			// The new field's type is the InputFieldType with the same name, so each
			// ChangeUserParameterType name must also name an InputFieldType, or Enum.Parse throws
			// ArgumentException.
			Set(popup, "_newInputField", InputField(gameObject.transform, "_newInputField", Enum.Parse<InputFieldType>(type.ToString())));
			Wire(popup);
			return popup;
		}

		private static ScriptableObject LoadAsset(Type type, string file)
		{
			ScriptableObject asset = ScriptableObject.CreateInstance(type);
			foreach (JProperty property in JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", file))).Properties())
			{
				// Each JSON property must name a field of the asset type; otherwise GetField
				// returns null and SetValue throws NullReferenceException.
				FieldInfo field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				field.SetValue(asset, property.Value.ToObject(field.FieldType));
			}
			return asset;
		}

		private static CanvasGroup Hidden(CanvasGroup group)
		{
			group.alpha = 0;
			group.interactable = false;
			group.blocksRaycasts = false;
			return group;
		}

		private static IEnumerable<GameObject> Descendants(GameObject gameObject)
		{
			return new[] { gameObject }.Concat(Enumerable.Range(0, gameObject.transform.childCount)
				.SelectMany(i => Descendants(gameObject.transform.GetChild(i).gameObject)));
		}

		private static object Get(object owner, string field) =>
			owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

		private static void Set(object owner, string field, object value) =>
			owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
	}
}
