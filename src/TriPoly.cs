using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Splits one planar polygon, convex or concave, into triangles by clipping ears in the polygon's
/// own plane, so any orientation works (XZ outlines, bar end rings, model faces). Each triangle is
/// wound against the point order, as DAE's fan does (corners 0,2,1): the callers build their
/// faces from that. Fewer than three points give {-1}.
/// </summary>
public class TriPoly {
	public int[] Patch(Vector3[] pts) {
		if (pts == null || pts.Length < 3) {
			return new int[] { -1 };
		}
		int n = pts.Length;
		// Newell's normal: the plane of the outline and the turning sense of its point order.
		Vector3 nrm = Vector3.zero;
		float scale = 0f;
		for (int i = 0; i < n; i++) {
			Vector3 a = pts[i], b = pts[(i + 1) % n];
			nrm.x += (a.y - b.y) * (a.z + b.z);
			nrm.y += (a.z - b.z) * (a.x + b.x);
			nrm.z += (a.x - b.x) * (a.y + b.y);
			scale = Mathf.Max(scale, Vector3.Dot(b - a, b - a));
		}
		List<int> tris = new List<int>();
		if (nrm.magnitude <= scale * 1e-7f) {
			// No area at all (all points on a line): a plain fan keeps the index count.
			for (int i = 1; i < n - 1; i++) {
				tris.Add(0); tris.Add(i + 1); tris.Add(i);
			}
			return tris.ToArray();
		}
		nrm = nrm / nrm.magnitude;
		float eps = scale * 1e-6f;
		List<int> idx = new List<int>();
		for (int i = 0; i < n; i++) {
			idx.Add(i);
		}
		while (idx.Count > 3) {
			int m = idx.Count, ear = -1, convex = -1, flat = -1;
			for (int i = 0; i < m && ear < 0; i++) {
				Vector3 a = pts[idx[(i + m - 1) % m]], b = pts[idx[i]], c = pts[idx[(i + 1) % m]];
				float turn = Vector3.Dot(Vector3.Cross(b - a, c - b), nrm);
				if (turn <= eps) {
					if (turn >= -eps && flat < 0) {
						flat = i;
					}
					continue;
				}
				if (convex < 0) {
					convex = i;
				}
				bool empty = true;
				for (int j = 0; j < m && empty; j++) {
					Vector3 p = pts[idx[j]];
					if (j == i || j == (i + m - 1) % m || j == (i + 1) % m || p == a || p == b || p == c) {
						continue;
					}
					empty = !(Vector3.Dot(Vector3.Cross(b - a, p - a), nrm) >= 0f && Vector3.Dot(Vector3.Cross(c - b, p - b), nrm) >= 0f && Vector3.Dot(Vector3.Cross(a - c, p - c), nrm) >= 0f);
				}
				if (empty) {
					ear = i;
				}
			}
			if (ear < 0 && flat >= 0) {
				// A point on a straight run (or a spike) encloses nothing: drop it.
				idx.RemoveAt(flat);
				continue;
			}
			if (ear < 0) {
				// A crossing outline has no clean ear: clip a convex corner anyway.
				ear = convex >= 0 ? convex : 0;
			}
			int mm = idx.Count;
			tris.Add(idx[(ear + mm - 1) % mm]); tris.Add(idx[(ear + 1) % mm]); tris.Add(idx[ear]);
			idx.RemoveAt(ear);
		}
		if (Mathf.Abs(Vector3.Dot(Vector3.Cross(pts[idx[1]] - pts[idx[0]], pts[idx[2]] - pts[idx[1]]), nrm)) > eps || tris.Count == 0) {
			tris.Add(idx[0]); tris.Add(idx[2]); tris.Add(idx[1]);
		}
		return tris.ToArray();
	}
}
