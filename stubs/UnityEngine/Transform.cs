// Stand-in for the Unity engine (not the real engine): Transform, the hierarchy and its '/'-paths
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPos;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = Vector3.one;

		internal Transform() { }

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		// Each '/'-separated part names a direct child; "" or "." stays, ".." goes up.
		public Transform Find(string n)
		{
			Transform t = this;
			if (n == null) return null;
			foreach (string part in n.Split('/'))
			{
				if (part == "" || part == ".") continue;
				if (part == "..") { t = t.parentT; if (t == null) return null; continue; }
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		[Obsolete("FindChild has been deprecated. Use Find instead (UnityUpgradable) -> Find([mscorlib] System.String)", false)]
		public Transform FindChild(string n) => Find(n);

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set the parent to a child of itself."); return; }
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			bool wasActive = go.activeInHierarchy;
			if (parentT != null) parentT.children.Remove(this); else Engine.RemoveRoot(this);
			parentT = p;
			if (p != null) p.children.Add(this); else if (!go.asset) Engine.AddRoot(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (wasActive != go.activeInHierarchy) Engine.Refresh(go);
		}
		static float Div(float a, float b) => b == 0 ? a : a / b;

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 position
		{
			get => parentT != null ? parentT.TransformPoint(localPos) : localPos;
			set => localPos = parentT != null ? parentT.InverseTransformPoint(value) : value;
		}
		public Quaternion rotation
		{
			get => parentT != null ? parentT.rotation * localRot : localRot;
			set => localRot = parentT != null ? Quaternion.Inverse(parentT.rotation) * value : value;
		}
		public Vector3 lossyScale => parentT != null ? Vector3.Scale(parentT.lossyScale, localScl) : localScl;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = localPos + localRot * Vector3.Scale(localScl, p);
			return parentT != null ? parentT.TransformPoint(w) : w;
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			Vector3 l = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(l.x, localScl.x), Div(l.y, localScl.y), Div(l.z, localScl.z));
		}

		internal virtual void CopyFrom(Transform t) { localPos = t.localPos; localRot = t.localRot; localScl = t.localScl; }
	}
}
