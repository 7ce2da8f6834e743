using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// What DAE reads from a model: one shared list each of positions, normals and uvs, and per object
/// its material groups of triangle corners (three FaceIndices a triangle, indices into the shared
/// lists). PopulateMeshes makes one mesh per object with one submesh per material group.
/// </summary>
public class GeometryBuffer {
	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector3> normals = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();

	// Name of the object and group that exist before anything is pushed.
	private const string DefaultName = "_spc_default";
	private List<ObjectData> objects = new List<ObjectData>();

	private class GroupData {
		public string name;
		public List<FaceIndices> faces = new List<FaceIndices>();
	}
	private class ObjectData {
		public string name;
		public List<GroupData> groups = new List<GroupData>();
		public GroupData current;
	}

	public GeometryBuffer() {
		PushObject(DefaultName);
	}

	public int numObjects {
		get { return objects.Count; }
	}

	/// <summary>
	/// Starts a new object. The previous one is dropped if it got no faces.
	/// </summary>
	public void PushObject(string name) {
		if (objects.Count > 0 && FaceCount(objects[objects.Count - 1]) == 0) {
			objects.RemoveAt(objects.Count - 1);
		}
		ObjectData o = new ObjectData();
		o.name = name;
		objects.Add(o);
		PushMaterialGroup(DefaultName);
	}

	/// <summary>
	/// Following faces go to the group of this material in the current object; a material seen
	/// before in the object continues its group, so each material is one submesh.
	/// </summary>
	public void PushMaterialGroup(string name) {
		ObjectData o = objects[objects.Count - 1];
		GroupData g = o.groups.Find(delegate(GroupData item) { return item.name == name; });
		if (g == null) {
			g = new GroupData();
			g.name = name;
			o.groups.Add(g);
		}
		o.current = g;
	}

	public void PushVertex(Vector3 v) {
		vertices.Add(v);
	}

	public void PushNormal(Vector3 v) {
		normals.Add(v);
	}

	public void PushUV(Vector2 v) {
		uvs.Add(v);
	}

	public void PushFace(FaceIndices f) {
		objects[objects.Count - 1].current.faces.Add(f);
	}

	/// <summary>
	/// Drops empty groups and objects (one object always stays) and checks every object against
	/// the mesh limits: false if one needs more than 65535 vertices or 65535 triangles.
	/// </summary>
	public bool PreProcessAndCheck(bool verbose) {
		foreach (ObjectData o in objects) {
			o.groups.RemoveAll(delegate(GroupData g) { return g.faces.Count < 3; });
			foreach (GroupData g in o.groups) {
				g.faces.RemoveRange(g.faces.Count - g.faces.Count % 3, g.faces.Count % 3);
			}
		}
		List<ObjectData> kept = objects.FindAll(delegate(ObjectData o) { return o.groups.Count > 0; });
		if (kept.Count > 0) {
			objects = kept;
		} else {
			objects.RemoveRange(1, objects.Count - 1);
		}
		bool ok = true;
		foreach (ObjectData o in objects) {
			HashSet<FaceIndices> corners = new HashSet<FaceIndices>();
			foreach (GroupData g in o.groups) {
				foreach (FaceIndices f in g.faces) {
					corners.Add(f);
				}
			}
			int tris = FaceCount(o) / 3;
			if (corners.Count > 65535 || tris > 65535) {
				ok = false;
			}
		}
		return ok;
	}

	/// <summary>
	/// Every material group name, each once, in the order first pushed.
	/// </summary>
	public string[] ReturnMaterialNames() {
		List<string> names = new List<string>();
		foreach (ObjectData o in objects) {
			foreach (GroupData g in o.groups) {
				if (g.faces.Count > 0 && !names.Contains(g.name)) {
					names.Add(g.name);
				}
			}
		}
		return names.ToArray();
	}

	/// <summary>
	/// Object i becomes the mesh of gs[i], which is named after it: each distinct corner is one
	/// vertex, each material group one submesh with mats[group name] as its material. A corner
	/// without a normal of its own in the model gets one made from its faces.
	/// </summary>
	public void PopulateMeshes(GameObject[] gs, Dictionary<string, Material> mats) {
		bool hasUV = uvs.Count > 0;
		for (int i = 0; i < gs.Length && i < objects.Count; i++) {
			ObjectData o = objects[i];
			if (o.name != DefaultName) {
				gs[i].name = o.name;
			}
			Dictionary<FaceIndices, int> corner = new Dictionary<FaceIndices, int>();
			List<Vector3> v = new List<Vector3>();
			List<Vector3> n = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			Material[] ms = new Material[o.groups.Count];
			int[][] subs = new int[o.groups.Count][];
			for (int g = 0; g < o.groups.Count; g++) {
				GroupData gd = o.groups[g];
				Material m;
				ms[g] = (mats != null && mats.TryGetValue(gd.name, out m)) ? m : null;
				subs[g] = new int[gd.faces.Count];
				for (int c = 0; c < gd.faces.Count; c++) {
					FaceIndices f = gd.faces[c];
					int k;
					if (!corner.TryGetValue(f, out k)) {
						k = v.Count;
						corner.Add(f, k);
						v.Add(f.vi >= 0 && f.vi < vertices.Count ? vertices[f.vi] : Vector3.zero);
						uv.Add(hasUV && f.vu >= 0 && f.vu < uvs.Count ? uvs[f.vu] : new Vector2(0f, 0f));
						n.Add(Vector3.zero);
					}
					subs[g][c] = k;
				}
				for (int c = 0; c + 2 < subs[g].Length; c += 3) {
					int a = subs[g][c], b = subs[g][c + 1], d = subs[g][c + 2];
					Vector3 fn = Vector3.Cross(v[b] - v[a], v[d] - v[a]);
					n[a] = n[a] + fn; n[b] = n[b] + fn; n[d] = n[d] + fn;
				}
			}
			// A corner with a normal of its own keeps it; the others take their faces' summed normal.
			foreach (KeyValuePair<FaceIndices, int> c in corner) {
				Vector3 s = n[c.Value];
				n[c.Value] = c.Key.vn >= 0 && c.Key.vn < normals.Count ? normals[c.Key.vn] : (s.magnitude > 0f ? s / s.magnitude : Vector3.up);
			}
			Mesh mesh = new Mesh();
			mesh.name = o.name;
			mesh.vertices = v.ToArray();
			mesh.normals = n.ToArray();
			if (hasUV) {
				mesh.uv = uv.ToArray();
			}
			if (subs.Length > 0) {
				mesh.subMeshCount = subs.Length;
			}
			for (int g = 0; g < subs.Length; g++) {
				mesh.SetTriangles(subs[g], g);
			}
			gs[i].GetComponent<MeshFilter>().mesh = mesh;
			gs[i].renderer.materials = ms;
		}
	}

	private int FaceCount(ObjectData o) {
		int c = 0;
		foreach (GroupData g in o.groups) {
			c += g.faces.Count;
		}
		return c;
	}
}
