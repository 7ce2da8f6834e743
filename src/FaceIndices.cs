using UnityEngine;

/// <summary>
/// One OBJ face corner: the vertex, texture coordinate and normal indices.
/// </summary>
public struct FaceIndices{
	public int vi;
	public int vu;
	public int vn = -1; // -1: the corner has no normal of its own
	public FaceIndices() { }
}
