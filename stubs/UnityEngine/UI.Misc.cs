// Stand-in for part of the Unity engine: renderers, colliders, camera, animator, particles, canvas and the
// on-screen keyboard, as plain state holders (no drawing, no physics). Written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Font : Object { }

	public sealed class Canvas : Behaviour { }

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Collider2D : Behaviour { }
	public sealed class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }

	// Stand-in: an orthographic projection centred on the camera's position (the game's camera is orthographic).
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public float aspect = (float)Screen.width / Screen.height;

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - 0.5f) * 2 * orthographicSize * aspect, c.y + (p.y - 0.5f) * 2 * orthographicSize, c.z + p.z);
		}
	}

	public struct AnimatorStateInfo
	{
		readonly string name;
		public AnimatorStateInfo(string name) { this.name = name; } // stand-in's own
		public bool IsName(string n) { return name != null && (name == n || name.EndsWith("." + n)); }
	}

	public abstract class StateMachineBehaviour
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	// Stand-in: no animation controller runs. Parameters set are recorded (Bools, Triggers: stand-in's own);
	// Play(state) leaves the current state, calling the behaviours the host attached, and enters the new one.
	public sealed class Animator : Behaviour
	{
		[System.NonSerialized] public Dictionary<string, bool> Bools = new Dictionary<string, bool>();
		[System.NonSerialized] public List<string> Triggers = new List<string>();
		[System.NonSerialized] public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		string current;

		public void SetBool(string name, bool value) { Bools[name] = value; }
		public void SetTrigger(string name) { Triggers.Add(name); }

		public void Play(string stateName, int layer = -1, float normalizedTime = 0)
		{
			if (current != null) foreach (var b in behaviours.ToArray()) b.OnStateExit(this, new AnimatorStateInfo(current), 0);
			current = stateName;
		}
	}

	public sealed class ParticleSystem : Component
	{
		public void Play(bool withChildren = true) { }
		public void Pause(bool withChildren = true) { }
		public void Stop(bool withChildren = true) { }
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
