/// <summary>
/// Serializes a mesh into a flat binary block, and writes meshes and PNG-encoded textures to disk.
/// The private WriteMesh builds the bytes in memory with BinaryWriter, which writes little-endian
/// values. The public overload only writes those bytes to a file, and does nothing when no mesh is
/// given. Layout: submesh count, vertex count, one triangle count per submesh, a flag word, then
/// the vertex, normal, tangent and uv floats, and finally every submesh's indices.
/// </summary>
public class ProjectModelSave : UnityEngine.MonoBehaviour {
    public static void WriteMesh(UnityEngine.Mesh mesh, string FilePath)
    {
        byte[] buffer = WriteMesh(mesh);
        if (buffer == null)
            return;
        // FileMode.Create overwrites any existing file at FilePath.
        System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Create);
        fs.Write(buffer, 0, buffer.Length);
        fs.Close();
    }
    static byte[] WriteMesh(UnityEngine.Mesh mesh)
    {
        if (mesh == null)
        {
            UnityEngine.Debug.Log("No mesh given!");
            return null;
        }
        UnityEngine.Vector3[] vertices = mesh.vertices;
        UnityEngine.Vector3[] normals = mesh.normals;
        UnityEngine.Vector4[] tangents = mesh.tangents;
        UnityEngine.Vector2[] uv = mesh.uv;
        int[] triangles;
        // Bit 2 is always set; bits 4, 0x10 and 0x100 mark that normals, tangents and uvs follow.
        // A mesh with normals and uvs but no tangents gets 2|4|0x100 = 262.
        int flags = 2;
        if (normals.Length > 0)
            flags |= 4;
        if (tangents.Length > 0)
            flags |= 0x10;
        if (uv.Length > 0)
            flags |= 0x100;
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);
        binaryWriter.Write(mesh.subMeshCount);
        binaryWriter.Write(vertices.Length);

        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            triangles = mesh.GetTriangles(i);
            // Triangle counts are written, not index counts: 6 indices are written as 2.
            binaryWriter.Write(triangles.Length / 3);
        }

        binaryWriter.Write(flags);

        foreach (UnityEngine.Vector3 vector in vertices)
        {
            binaryWriter.Write(vector.x);
            binaryWriter.Write(vector.y);
            binaryWriter.Write(vector.z);
        }

        foreach (UnityEngine.Vector3 vector in normals)
        {
            binaryWriter.Write(vector.x);
            binaryWriter.Write(vector.y);
            binaryWriter.Write(vector.z);
        }

        foreach (UnityEngine.Vector4 vector in tangents)
        {
            binaryWriter.Write(vector.x);
            binaryWriter.Write(vector.y);
            binaryWriter.Write(vector.z);
            binaryWriter.Write(vector.w);
        }

        foreach (UnityEngine.Vector2 vector in uv)
        {
            binaryWriter.Write(vector.x);
            binaryWriter.Write(vector.y);
        }

        // Example: a mesh with one submesh, 4 vertices, 6 indices, normals and uvs gives 16 bytes
        // of header ints, 48 vertex bytes, 48 normal bytes, 32 uv bytes and 24 index bytes, 168 in
        // all.
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            triangles = mesh.GetTriangles(i);
            foreach (int j in triangles)
                binaryWriter.Write(j);
        }
        binaryWriter.Close();
        return memoryStream.ToArray();
    }
    public static void WriteTexture(UnityEngine.Texture2D mTexture, string FilePath) {
        // Only opening and writing the file are inside the try; a failure there is logged rather
        // than thrown.
        byte[] texBytes = mTexture.EncodeToPNG();

        try {
            using (System.IO.BinaryWriter texWriter = new System.IO.BinaryWriter(System.IO.File.Open(FilePath, System.IO.FileMode.Create))) {
                texWriter.Write(texBytes, 0, texBytes.Length);
                texWriter.Close();
            }
        }
        catch
        {
            UnityEngine.Debug.Log("Error writing texture");
        }
    }
}
