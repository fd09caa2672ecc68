// Stand-in for the Unity engine's Transform and RectTransform: a hierarchy of local positions, rotations and scales.
// Written from the game's callers. Every stand-in GameObject carries a RectTransform (a Transform too).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			bool wasActive = gameObject.activeInHierarchy;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
			if (worldPositionStays) position = world;
			if (wasActive != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !wasActive);
		}

		public Vector3 lossyScale
		{
			get
			{
				if (parentTransform == null) return localScale;
				var s = parentTransform.lossyScale;
				return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
			}
		}

		// World position: parent's position plus the parent-scaled local position (rotation is not composed).
		public Vector3 position
		{
			get
			{
				if (parentTransform == null) return localPosition;
				Vector3 p = parentTransform.position, s = parentTransform.lossyScale;
				return new Vector3(p.x + s.x * localPosition.x, p.y + s.y * localPosition.y, p.z + s.z * localPosition.z);
			}
			set
			{
				if (parentTransform == null) { localPosition = value; return; }
				Vector3 p = parentTransform.position, s = parentTransform.lossyScale;
				localPosition = new Vector3(Div(value.x - p.x, s.x), Div(value.y - p.y, s.y), Div(value.z - p.z, s.z));
			}
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value.x, value.y, value.z); } }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// With no anchors, anchoredPosition is just localPosition's x and y, and sizeDelta is the
		/// whole size used by rect and the offsets below. In Unity both are measured from the
		/// anchors, so they match this only for some anchor settings.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

		public Vector2 offsetMin
		{
			get { var a = anchoredPosition; return new Vector2(a.x - sizeDelta.x * pivot.x, a.y - sizeDelta.y * pivot.y); }
			set { SetEdges(value, offsetMax); }
		}
		public Vector2 offsetMax
		{
			get { var a = anchoredPosition; return new Vector2(a.x + sizeDelta.x * (1 - pivot.x), a.y + sizeDelta.y * (1 - pivot.y)); }
			set { SetEdges(offsetMin, value); }
		}
		void SetEdges(Vector2 min, Vector2 max)
		{
			sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
			anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
		}
	}
}
