// Stand-in for part of the Unity engine: renderers, colliders, camera, animator, particles, canvas and the
// on-screen keyboard, as plain state holders (no drawing, no physics). Written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public sealed class Canvas : Behaviour { }

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Collider2D : Behaviour { public Vector2 offset; }
	public sealed class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }

	// Stand-in: an orthographic projection centred on the camera's position (the game's camera is orthographic).
	public sealed class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5;
		public float aspect = (float)Screen.width / Screen.height;
		public Color backgroundColor = Color.black;
		public static Camera main { get { return FindObjectOfType<Camera>(); } }

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - 0.5f) * 2 * orthographicSize * aspect, c.y + (p.y - 0.5f) * 2 * orthographicSize, c.z + p.z);
		}
	}

	public struct AnimatorStateInfo
	{
		readonly string name;
		public float normalizedTime;
		public AnimatorStateInfo(string name, float normalizedTime = 0) { this.name = name; this.normalizedTime = normalizedTime; } // stand-in's own
		public bool IsName(string n) { return name != null && (name == n || name.EndsWith("." + n)); }
	}

	public abstract class StateMachineBehaviour
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	// Stand-in: no animation controller runs. Parameters set are recorded (Bools, Integers, Floats, Triggers: stand-in's own);
	// Play(state) leaves the current state and enters the new one, calling the behaviours the host attached.
	public sealed class Animator : Behaviour
	{
		[System.NonSerialized] public Dictionary<string, bool> Bools = new Dictionary<string, bool>();
		[System.NonSerialized] public Dictionary<string, int> Integers = new Dictionary<string, int>();
		[System.NonSerialized] public Dictionary<string, float> Floats = new Dictionary<string, float>();
		[System.NonSerialized] public List<string> Triggers = new List<string>();
		[System.NonSerialized] public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		public float speed = 1;
		string current;

		public void SetBool(string name, bool value) { Bools[name] = value; }
		public void SetInteger(string name, int value) { Integers[name] = value; }
		public void SetFloat(string name, float value) { Floats[name] = value; }
		public void SetTrigger(string name) { Triggers.Add(name); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(current); }

		public void Play(string stateName, int layer = -1, float normalizedTime = 0)
		{
			if (current != null) foreach (var b in behaviours.ToArray()) b.OnStateExit(this, new AnimatorStateInfo(current), 0);
			current = stateName;
			foreach (var b in behaviours.ToArray()) b.OnStateEnter(this, new AnimatorStateInfo(current, normalizedTime), 0);
		}
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public void Play(bool withChildren = true) { isPlaying = true; isPaused = false; }
		public void Pause(bool withChildren = true) { isPlaying = false; isPaused = true; }
		public void Stop(bool withChildren = true) { isPlaying = isPaused = false; }
	}

	public static class RectTransformUtility
	{
		// The child's rect in the root's space (positions only: the stand-in's transforms are not rotated).
		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			Rect r = child is RectTransform rt ? rt.rect : default(Rect);
			return new Bounds(child.position - root.position + (Vector3)r.center, r.size);
		}
	}

	public sealed class TouchScreenKeyboard
	{
		public static Rect area { get; set; } // set: stand-in's own (the host opens the keyboard)
	}
}
