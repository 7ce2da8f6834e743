using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mesh helpers shared by the drawing prefabs, the selection tools and the model import.
/// </summary>
public static class MeshOp {
	
	public class CombineResult {
		public bool success;
		public Mesh mesh;
		public Material[] materials;
	}
	
	// Collider meshes are coarsened until they hold at most this many triangles.
	private const int ColliderTriangles = 5000;
	
	/// <summary>
	/// Triangles of a planar outline, wound against its point order (see TriPoly); {-1} for fewer
	/// than three points.
	/// </summary>
	public static int[] TripolyTriangulate(Vector3[] pts) {
		return new TriPoly().Patch(pts);
	}
	
	/// <summary>
	/// Tangents (w = bitangent sign) from the positions, normals and uvs. With triangles the uv
	/// directions of each triangle are summed on its corners. The prefab scripts call this before
	/// they set their triangles; then each flat face (the vertices sharing a normal and a plane)
	/// takes the uv directions of a fan over its vertices. A vertex left without a direction gets
	/// one square to its normal.
	/// </summary>
	public static void TangentSolver(Mesh mesh) {
		Vector3[] v = mesh.vertices;
		Vector3[] n = mesh.normals;
		Vector2[] uv = mesh.uv;
		int count = v.Length;
		if (n.Length != count) {
			return;
		}
		Vector3[] su = new Vector3[count];
		Vector3[] sv = new Vector3[count];
		List<int> tri = new List<int>();
		for (int s = 0; s < mesh.subMeshCount; s++) {
			tri.AddRange(mesh.GetTriangles(s));
		}
		if (uv.Length == count && tri.Count > 2) {
			for (int i = 0; i + 2 < tri.Count; i += 3) {
				Vector3 du, dv;
				if (UVDirs(v, uv, tri[i], tri[i + 1], tri[i + 2], out du, out dv)) {
					for (int c = i; c < i + 3; c++) {
						su[tri[c]] = su[tri[c]] + du;
						sv[tri[c]] = sv[tri[c]] + dv;
					}
				}
			}
		} else if (uv.Length == count) {
			Dictionary<string, List<int>> faces = new Dictionary<string, List<int>>();
			for (int i = 0; i < count; i++) {
				Vector3 nn = n[i].normalized;
				string key = Mathf.RoundToInt(nn.x * 1000f) + " " + Mathf.RoundToInt(nn.y * 1000f) + " " + Mathf.RoundToInt(nn.z * 1000f) + " " + Mathf.RoundToInt(Vector3.Dot(nn, v[i]) * 1000f);
				List<int> f;
				if (!faces.TryGetValue(key, out f)) {
					f = new List<int>();
					faces.Add(key, f);
				}
				f.Add(i);
			}
			foreach (List<int> f in faces.Values) {
				Vector3 tu = Vector3.zero, tv = Vector3.zero, du, dv;
				for (int i = 1; i + 1 < f.Count; i++) {
					if (UVDirs(v, uv, f[0], f[i], f[i + 1], out du, out dv)) {
						tu = tu + du;
						tv = tv + dv;
					}
				}
				foreach (int i in f) {
					su[i] = tu;
					sv[i] = tv;
				}
			}
		}
		Vector4[] tangents = new Vector4[count];
		for (int i = 0; i < count; i++) {
			Vector3 nn = n[i].magnitude > 0f ? n[i] / n[i].magnitude : Vector3.up;
			Vector3 t = su[i] - nn * Vector3.Dot(nn, su[i]);
			if (t.magnitude < 1e-12f) {
				t = Vector3.Cross(nn, Mathf.Abs(nn.y) < 0.9f ? Vector3.up : Vector3.right);
			}
			t = t / t.magnitude;
			float w = Vector3.Dot(Vector3.Cross(nn, t), sv[i]) < 0f ? -1f : 1f;
			tangents[i] = new Vector4(t.x, t.y, t.z, w);
		}
		mesh.tangents = tangents;
	}
	
	// The directions of growing u and v across triangle (a, b, c); false when its uvs have no area.
	private static bool UVDirs(Vector3[] v, Vector2[] uv, int a, int b, int c, out Vector3 du, out Vector3 dv) {
		Vector3 e1 = v[b] - v[a], e2 = v[c] - v[a];
		float s1 = uv[b].x - uv[a].x, s2 = uv[c].x - uv[a].x, t1 = uv[b].y - uv[a].y, t2 = uv[c].y - uv[a].y;
		float d = s1 * t2 - s2 * t1;
		du = Vector3.zero;
		dv = Vector3.zero;
		if (Mathf.Abs(d) < 1e-12f || Vector3.Dot(Vector3.Cross(e1, e2), Vector3.Cross(e1, e2)) < 1e-20f) {
			return false;
		}
		du = (e1 * t2 - e2 * t1) * (1f / d);
		dv = (e2 * s1 - e1 * s2) * (1f / d);
		return true;
	}
	
	/// <summary>
	/// The rotation the selected objects share: each euler angle common to all of them is kept,
	/// any angle on which they differ is 0.
	/// </summary>
	public static Quaternion QuaternionCommonEuler(List<Quaternion> rots) {
		if (rots.Count == 0) {
			return Quaternion.identity;
		}
		Vector3 e = rots[0].eulerAngles;
		bool x = true, y = true, z = true;
		foreach (Quaternion q in rots) {
			Vector3 o = q.eulerAngles;
			x = x && SameAngle(e.x, o.x);
			y = y && SameAngle(e.y, o.y);
			z = z && SameAngle(e.z, o.z);
		}
		return Quaternion.Euler(x ? e.x : 0f, y ? e.y : 0f, z ? e.z : 0f);
	}
	
	private static bool SameAngle(float a, float b) {
		float d = Mathf.Abs(a - b) % 360f;
		return d < 0.01f || d > 359.99f;
	}
	
	/// <summary>
	/// The objects whose bounds (renderer bounds, else their position) lie wholly inside the
	/// screen rectangle spanned by the pixel points a and b, seen through the main camera: every
	/// corner in front of the camera and within the four planes through the rectangle's edges.
	/// </summary>
	public static GameObject[] BoundsInMarquee(Vector3 a, Vector3 b, GameObject[] gos) {
		List<GameObject> inside = new List<GameObject>();
		Camera cam = Camera.main;
		float x0 = Mathf.Min(a.x, b.x), x1 = Mathf.Max(a.x, b.x), y0 = Mathf.Min(a.y, b.y), y1 = Mathf.Max(a.y, b.y);
		if (cam == null || x1 - x0 < 1f || y1 - y0 < 1f) {
			return inside.ToArray();
		}
		Ray[] edge = new Ray[] {
			cam.ScreenPointToRay(new Vector3(x0, y0, 0f)), cam.ScreenPointToRay(new Vector3(x1, y0, 0f)),
			cam.ScreenPointToRay(new Vector3(x1, y1, 0f)), cam.ScreenPointToRay(new Vector3(x0, y1, 0f))
		};
		Ray mid = cam.ScreenPointToRay(new Vector3((x0 + x1) / 2f, (y0 + y1) / 2f, 0f));
		Vector3 eye = mid.GetPoint(0f), look = mid.GetPoint(1f) - eye;
		Vector3[] po = new Vector3[4], pn = new Vector3[4];
		for (int i = 0; i < 4; i++) {
			Ray r = edge[i], r2 = edge[(i + 1) % 4];
			po[i] = r.GetPoint(0f);
			pn[i] = Vector3.Cross(r.GetPoint(1f) - po[i], r2.GetPoint(1f) - po[i]);
			// Face each plane's normal into the rectangle.
			if (Vector3.Dot(pn[i], mid.GetPoint(1f) - po[i]) < 0f) {
				pn[i] = pn[i] * -1f;
			}
		}
		foreach (GameObject go in gos) {
			if (go == null) {
				continue;
			}
			Vector3 min = go.transform.position, size = Vector3.zero;
			if (go.renderer != null) {
				Bounds bb = go.renderer.bounds;
				min = bb.min;
				size = bb.size;
			}
			bool all = true;
			for (int c = 0; c < 8 && all; c++) {
				Vector3 p = min + new Vector3((c & 1) == 0 ? 0f : size.x, (c & 2) == 0 ? 0f : size.y, (c & 4) == 0 ? 0f : size.z);
				all = Vector3.Dot(p - eye, look) > 0f;
				for (int i = 0; i < 4 && all; i++) {
					all = Vector3.Dot(p - po[i], pn[i]) >= 0f;
				}
			}
			if (all) {
				inside.Add(go);
			}
		}
		return inside.ToArray();
	}
	
	/// <summary>
	/// Joins the filters' meshes as they stand (their vertices are already in the space of the
	/// object that takes the result) into one mesh with one submesh per distinct material, the
	/// submeshes using the same material merged. No success past 65535 vertices.
	/// </summary>
	public static CombineResult CombineMeshesAndMaterials(MeshFilter[] filters, MeshRenderer[] renderers) {
		CombineResult cr = new CombineResult();
		List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<Vector4> tan = new List<Vector4>();
		List<Material> mats = new List<Material>();
		List<List<int>> subs = new List<List<int>>();
		bool hasN = false, hasUV = false, hasT = false;
		for (int i = 0; i < filters.Length; i++) {
			if (filters[i] == null || filters[i].mesh == null) {
				continue;
			}
			Mesh m = filters[i].mesh;
			Material[] sm = (renderers != null && i < renderers.Length && renderers[i] != null) ? renderers[i].sharedMaterials : new Material[0];
			Vector3[] mv = m.vertices, mn = m.normals;
			Vector2[] muv = m.uv;
			Vector4[] mt = m.tangents;
			int off = v.Count;
			v.AddRange(mv);
			hasN |= mn.Length == mv.Length && mv.Length > 0;
			hasUV |= muv.Length == mv.Length && mv.Length > 0;
			hasT |= mt.Length == mv.Length && mv.Length > 0;
			n.AddRange(mn.Length == mv.Length ? mn : new Vector3[mv.Length]);
			uv.AddRange(muv.Length == mv.Length ? muv : new Vector2[mv.Length]);
			tan.AddRange(mt.Length == mv.Length ? mt : new Vector4[mv.Length]);
			for (int s = 0; s < m.subMeshCount; s++) {
				// A submesh past the renderer's material list draws with its last material.
				Material mat = sm.Length == 0 ? null : sm[s < sm.Length ? s : sm.Length - 1];
				int k = mats.IndexOf(mat);
				if (k < 0) {
					mats.Add(mat);
					subs.Add(new List<int>());
					k = mats.Count - 1;
				}
				foreach (int t in m.GetTriangles(s)) {
					subs[k].Add(t + off);
				}
			}
		}
		cr.materials = mats.ToArray();
		if (v.Count > 65535) {
			cr.success = false;
			return cr;
		}
		cr.mesh = new Mesh();
		cr.mesh.vertices = v.ToArray();
		if (hasN) {
			cr.mesh.normals = n.ToArray();
		}
		if (hasUV) {
			cr.mesh.uv = uv.ToArray();
		}
		if (hasT) {
			cr.mesh.tangents = tan.ToArray();
		}
		if (subs.Count > 0) {
			cr.mesh.subMeshCount = subs.Count;
		}
		for (int s = 0; s < subs.Count; s++) {
			cr.mesh.SetTriangles(subs[s].ToArray(), s);
		}
		cr.success = true;
		return cr;
	}
	
	/// <summary>
	/// Gives each object a MeshCollider on a reduced copy of its mesh, named after the mesh plus
	/// "_" + name: positions only, one triangle list, the corners welded on a grid that starts at
	/// 1/1024 of the mesh size and coarsens until at most ColliderTriangles triangles remain;
	/// triangles that collapse are dropped.
	/// </summary>
	public static void AddReducedMeshColliders(GameObject[] gos, string name) {
		foreach (GameObject go in gos) {
			MeshFilter mf = go == null ? null : go.GetComponent<MeshFilter>();
			if (mf == null || mf.mesh == null) {
				continue;
			}
			Mesh src = mf.mesh;
			Vector3[] v = src.vertices;
			List<int> tri = new List<int>();
			for (int s = 0; s < src.subMeshCount; s++) {
				tri.AddRange(src.GetTriangles(s));
			}
			Vector3 lo = src.bounds.min, size = src.bounds.size;
			float extent = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
			List<Vector3> nv = new List<Vector3>();
			List<int> nt = new List<int>();
			for (int res = 1024; ; res /= 2) {
				float cell = extent > 0f ? extent / res : 1f;
				Dictionary<string, int> weld = new Dictionary<string, int>();
				int[] remap = new int[v.Length];
				nv.Clear();
				nt.Clear();
				for (int i = 0; i < v.Length; i++) {
					string key = Mathf.FloorToInt((v[i].x - lo.x) / cell) + " " + Mathf.FloorToInt((v[i].y - lo.y) / cell) + " " + Mathf.FloorToInt((v[i].z - lo.z) / cell);
					if (!weld.TryGetValue(key, out remap[i])) {
						remap[i] = nv.Count;
						weld.Add(key, nv.Count);
						nv.Add(v[i]);
					}
				}
				for (int i = 0; i + 2 < tri.Count; i += 3) {
					int a = remap[tri[i]], b = remap[tri[i + 1]], c = remap[tri[i + 2]];
					if (a != b && b != c && a != c) {
						nt.Add(a); nt.Add(b); nt.Add(c);
					}
				}
				if (nt.Count / 3 <= ColliderTriangles || res <= 8) {
					break;
				}
			}
			Mesh reduced = new Mesh();
			reduced.name = src.name + "_" + name;
			reduced.vertices = nv.ToArray();
			reduced.triangles = nt.ToArray();
			MeshCollider mc = go.GetComponent<MeshCollider>();
			if (mc == null) {
				mc = go.AddComponent<MeshCollider>();
			}
			mc.sharedMesh = reduced;
		}
	}
}
