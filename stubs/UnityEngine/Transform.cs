// Stand-in for Unity's Transform and RectTransform: parent, ordered children, local position and scale (world
// position adds the parents' positions times their scales; rotation is kept but not applied). On a placeholder
// object, Find and GetChild create a missing child. For UI, anchoredPosition is the local position.
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Quaternion m_LocalRotation = Quaternion.identity;

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }

		internal void Attach(Transform p)
		{
			m_Parent = p;
			p.m_Children.Add(this);
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else Engine.RemoveRoot(m_GameObject);
			m_Parent = null;
			if (p != null) Attach(p);
			else Engine.AddRoot(m_GameObject);
			// Only the world position is kept here; Unity's SetParent with worldPositionStays also
			// keeps the world rotation and scale.
			if (worldPositionStays) position = world;
			if (m_GameObject.activeInHierarchy) Engine.AwakeTree(m_GameObject);
		}

		internal Vector3 lossyScale
		{
			get
			{
				if (m_Parent == null) return m_LocalScale;
				Vector3 s = m_Parent.lossyScale;
				return new Vector3(s.x * m_LocalScale.x, s.y * m_LocalScale.y, s.z * m_LocalScale.z);
			}
		}

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		/// <summary>
		/// Returns the local rotation with no parent applied, unlike Unity, where rotation is the
		/// world rotation.
		/// </summary>
		public Quaternion rotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }

		public Vector3 position
		{
			get
			{
				if (m_Parent == null) return m_LocalPosition;
				Vector3 s = m_Parent.lossyScale, p = m_Parent.position;
				return new Vector3(p.x + s.x * m_LocalPosition.x, p.y + s.y * m_LocalPosition.y, p.z + s.z * m_LocalPosition.z);
			}
			set
			{
				if (m_Parent == null) { m_LocalPosition = value; return; }
				Vector3 s = m_Parent.lossyScale, p = m_Parent.position;
				m_LocalPosition = new Vector3(Div(value.x - p.x, s.x), Div(value.y - p.y, s.y), Div(value.z - p.z, s.z));
			}
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Vector3 e = m_LocalRotation.eulerAngles;
			m_LocalRotation = Quaternion.Euler(e.x + xAngle, e.y + yAngle, e.z + zAngle);
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.m_Children) if (!c.m_Destroyed && c.name == part) { next = c; break; }
				if (next == null && t.m_GameObject.m_Placeholder) next = Engine.CreatePlaceholder(part, t).transform;
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform GetChild(int index)
		{
			while (m_GameObject.m_Placeholder && m_Children.Count <= index)
				Engine.CreatePlaceholder("Child" + m_Children.Count, this);
			return m_Children[index];
		}

		public void SetAsLastSibling()
		{
			if (m_Parent == null) return;
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Add(this);
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(m_Children).GetEnumerator(); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
		}
		public Vector3 anchoredPosition3D { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
	}
}
