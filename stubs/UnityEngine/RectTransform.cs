// Stand-in for the Unity engine (not the real engine): RectTransform, a Transform with a size and pivot
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100, 100);

		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

		// The size is sizeDelta alone: anchors do not stretch here.
		public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

		// Bottom-left, top-left, top-right, bottom-right, in world space.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
		}

		internal override void CopyFrom(Transform t)
		{
			base.CopyFrom(t);
			if (t is RectTransform r) { m_Pivot = r.m_Pivot; m_SizeDelta = r.m_SizeDelta; }
		}
	}
}
