/*
 * Builds a Mesh from a little-endian binary file. The file starts with a part count, a vertex
 * count, one triangle count per part and a feature mask. Positions follow, then optional normals,
 * tangents and UVs, then each part's triangle indices as int32 triples. The path overload reads
 * the file into memory; the byte overload parses it, printing a message and returning null on a
 * bad header.
 */
using System.IO;

using UnityEngine;
public class ProjectModelLoad : MonoBehaviour {
    public static Mesh ReadMesh(string mPath)
    {
        FileStream file = new FileStream(mPath, FileMode.Open, FileAccess.Read);
        byte[] bytes = new byte[file.Length];
        int length = (int)file.Length;
        int pos = 0;
        // Read may return fewer bytes than asked, so the loop continues until the buffer is full
        // or the file ends.
        while (length > 0)
        {
            int amt = file.Read(bytes, pos, length);
            if (amt == 0) break;
            pos += amt;
            length -= amt;
        }
        file.Close();
        return ReadMesh(bytes);
    }

    private static Mesh ReadMesh(byte[] bytes)
    {
        // Twelve bytes is the smallest header: part count, vertex count and feature mask, with no
        // parts.
        if (bytes.Length < 12)
        {
            print("Invalid mesh file!");
            return null;
        }
        // Data shorter than its header promises makes BinaryReader throw EndOfStreamException
        // while reading.
        BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
        System.Collections.Generic.List<int> subMeshes = new System.Collections.Generic.List<int>();
        int parts = reader.ReadInt32();
        int vertexCount = reader.ReadInt32();
        int i;
        int triangleCount = 0;

        for (i = 0; i < parts; i++)
        {
            int sub = reader.ReadInt32();
            subMeshes.Add(sub);
            triangleCount += sub;
        }
        int features = reader.ReadInt32();

        if (vertexCount < 0 || vertexCount > 65535)
        {
            print("Invalid vertex count in the mesh data!");
            return null;
        }
        // Only a negative sum of triangle counts is refused: the 16-bit limit is on vertex
        // indices, not on how many triangles use them.
        if (triangleCount < 0)
        {
            print("Invalid triangle count in the mesh data!");
            return null;
        }

        // Each block below is present only when its bit is set in features: 4 for normals, 16 for
        // tangents and 256 for UVs. For example, 260 gives normals and UVs but no tangents.
        Mesh result = new Mesh();

        // Reading vertices
        Vector3[] vertices = new Vector3[vertexCount];
        for (i = 0; i < vertexCount; i++)
        {
            vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
        result.vertices = vertices;
        // Reading normals
        if ((features & 4) == 4)
        {
            Vector3[] normals = new Vector3[vertexCount];
            for (i = 0; i < vertexCount; i++)
            {
                normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            result.normals = normals;
        }
        // Reading tangents
        if ((features & 16) == 16)
        {
            Vector4[] tangents = new Vector4[vertexCount];
            for (i = 0; i < vertexCount; i++)
            {
                tangents[i] = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            result.tangents = tangents;
        }
        // Reading uvs
        if ((features & 256) == 256)
        {
            Vector2[] uvs = new Vector2[vertexCount];
            for (i = 0; i < vertexCount; i++)
            {
                uvs[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            }
            result.uv = uvs;
        }
        // Reading the index buffers
        result.subMeshCount = parts;
        // subMeshCount is set first so each part can take its own index; part i reads three int32
        // values per triangle.
        for (i = 0; i < parts; i++)
        {
            int[] tris = new int[subMeshes[i] * 3];
            for (int j = 0; j < subMeshes[i]; j++)
            {
                tris[j * 3] = reader.ReadInt32();
                tris[j * 3 + 1] = reader.ReadInt32();
                tris[j * 3 + 2] = reader.ReadInt32();
            }
            result.SetTriangles(tris, i);
        }
        reader.Close();
        return result;
    }
}
