/*
 * Builds the objects the app keeps across scenes and wires screens the way a scene would. Scene
 * adds the component to a deactivated object, runs the optional setup, and lets Wire fill every
 * still-null public reference field with a new child object. It restores the object's active state
 * last, so Awake and OnEnable see a fully wired component. App must run before any screen that
 * reads the MainManager, LoginManager or AlertManager instances.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
	/// <summary>
	/// The app's persistent objects as the first scene holds them, and screens wired as a scene wires them.
	/// </summary>
	public abstract class ScreenTest : GameTest
	{
		protected AlertManager Alerts;

		protected void App()
		{
			Scene<UserPreferences>();
			Scene<MainManager>();
			Scene<KitsManager>();
			Scene<KitsDataContainer>().PathIdentifier = "kits";
			Scene<PurchasesDataContainer>().PathIdentifier = "purchases";
			Scene<LoginManager>();
			Scene<AudioManager>();
			Alerts = Scene<AlertManager>();
			// The alert starts hidden. Its two button objects get Buttons whose clicks call
			// ButtonClick with true or false.
			Alerts.alert.SetActive(false);
			Alerts.buttonTrue.AddComponent<Button>().onClick.AddListener(() => Alerts.ButtonClick(true));
			Alerts.buttonFalse.AddComponent<Button>().onClick.AddListener(() => Alerts.ButtonClick(false));
			// One step lets the new managers finish starting up before a test carries on.
			Engine.Step();
		}

		/// <summary>A component on a new object, each empty reference field given an object of its own (child).</summary>
		protected static T Scene<T>(Action<T> before = null, GameObject go = null) where T : Component
		{
			go = go ?? new GameObject(typeof(T).Name);
			// The object is deactivated so that Unity holds back Awake and OnEnable until setup
			// and wiring are done.
			bool active = go.activeSelf;
			go.SetActive(false);
			T component = go.AddComponent<T>();
			before?.Invoke(component);
			Wire(component);
			go.SetActive(active);
			return component;
		}

		protected static void Wire(Component component)
		{
			foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type type = f.FieldType;
				// Only a GameObject or a concrete Component type gets a child, because
				// AddComponent cannot create an abstract type.
				bool reference = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract;
				// Fields marked NonSerialized, or already set by the setup callback, are left
				// untouched.
				if (!reference || f.IsNotSerialized || f.GetValue(component) != null) continue;
				var child = new GameObject(f.Name);
				child.transform.SetParent(component.transform);
				// Transform fields take the child's own transform, since a second Transform cannot
				// be added.
				f.SetValue(component, type == typeof(GameObject) ? child : (object)(typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type)));
			}
		}

		protected static void Login(string email)
		{
			Server.AddAccount("Me", email, "secret");
			bool? done = null;
			// The callback sets done, and RunUntil waits for either result, so a failed login is
			// not detected here.
			LoginManager.Instance.RequestEmailLogin(email, "secret", ok => done = ok);
			Engine.RunUntil(() => done != null);
		}

		protected static LoadingController Overlay()
		{
			var prefab = Engine.Prefab("loading");
			prefab.AddComponent<Animator>();
			Scene<LoadingCanvasController>(null, prefab);
			return Scene<LoadingController>(l => l.loadingPrefab = prefab);
		}

		protected static KitCard Card(Kit kit)
		{
			return Scene<KitCard>(c => c.kit = kit);
		}
	}
}
