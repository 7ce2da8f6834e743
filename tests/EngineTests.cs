// The project's own pieces run in this process on the engine stand-in: the mesh file, colours,
// undo through the frame loop, a dialogue answered by the scripted user, and the geometry classes.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class EngineTests
{
    public class UndoProbe : MonoBehaviour
    {
        public List<string> calls = new List<string>();
        void Undo() { calls.Add("Undo " + PlayerLoop.frameCount); }
        void Redo() { calls.Add("Redo " + PlayerLoop.frameCount); }
    }

    public class Asker : MonoBehaviour
    {
        public DialogueBox.Dialogue box = new DialogueBox.Dialogue();
        public int answer = -1;
        void Update() { if (answer == -1) answer = box.Choice("Save the show?", "Yes", "No", 200f, 80f, true); }
    }

    [Fact]
    public void MeshFileKeepsVerticesNormalsUvsAndSubmeshes()
    {
        Mesh m = new Mesh();
        m.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) };
        m.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
        m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
        m.subMeshCount = 2;
        m.SetTriangles(new[] { 0, 2, 1 }, 0);
        m.SetTriangles(new[] { 0, 3, 2 }, 1);
        string file = Path.Combine(Planner.NewDataFolder(), "quad.mesh");
        ProjectModelSave.WriteMesh(m, file);
        Mesh back = ProjectModelLoad.ReadMesh(file);
        Assert.Equal(m.vertices, back.vertices);
        Assert.Equal(m.normals, back.normals);
        Assert.Equal(m.uv, back.uv);
        Assert.Equal(2, back.subMeshCount);
        Assert.Equal(new[] { 0, 2, 1 }, back.GetTriangles(0));
        Assert.Equal(new[] { 0, 3, 2 }, back.GetTriangles(1));
    }

    [Fact]
    public void LabColoursOfKnownColoursAndTheirDistance()
    {
        LABColor white = LABColor.FromColor(Color.white), black = LABColor.FromColor(Color.black);
        Assert.Equal(100f, white.l, 1);
        Assert.Equal(0f, white.a, 1);
        Assert.Equal(0f, white.b, 1);
        Assert.Equal(0f, black.l, 1);
        Assert.Equal(100f, LABColor.Distance(white, black), 1);
        LABColor red = LABColor.FromColor(new Color(1, 0, 0));
        Assert.True(red.a > 60f && red.l > 45f && red.l < 60f, red.ToString());
    }

    [Fact]
    public void UndoAndRedoReachTheScriptOnTheNextFrame()
    {
        UndoClass.UndoList.Clear();
        UndoClass.RedoList.Clear();
        UndoProbe probe = new GameObject("probe").AddComponent<UndoProbe>();
        UndoClass.UndoRegister(probe);
        UndoClass.Undo();
        Assert.Empty(probe.calls);
        int frame = PlayerLoop.frameCount;
        PlayerLoop.Frame();
        UndoClass.Redo();
        PlayerLoop.Frame();
        Assert.Equal(new[] { "Undo " + (frame + 1), "Redo " + (frame + 2) }, probe.calls);
        Assert.Single(UndoClass.UndoList);
        Assert.Empty(UndoClass.RedoList);
    }

    [Fact]
    public void ChoiceAnsweredYesReturnsOneAndClosesItsWindow()
    {
        Asker asker = new GameObject("asker").AddComponent<Asker>();
        InputScript user = new InputScript(new StringReader(string.Empty));
        user.Execute("frames 2");
        string shown = ScenePrinter.Screen();
        Assert.Contains("Save the show?", shown);
        Assert.Contains("\"No\"", shown);
        user.Execute("click Yes");
        user.Execute("frames 2");
        Assert.Equal(1, asker.answer);
        Assert.DoesNotContain("Save the show?", ScenePrinter.Screen());
        Object.Destroy(asker.gameObject);
        PlayerLoop.Frame();
    }

    static float Area(Vector3 a, Vector3 b, Vector3 c)
    {
        return Vector3.Cross(b - a, c - a).magnitude / 2f;
    }

    [Fact]
    public void ConcaveOutlineTriangulatesInsideItself()
    {
        // An L: 2 x 2 with the 1 x 1 corner at (1..2, 1..2) cut away, area 3.
        Vector3[] l = { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, 2), new Vector3(0, 0, 2) };
        int[] tris = MeshOp.TripolyTriangulate(l);
        Assert.Equal(12, tris.Length);
        float sum = 0;
        for (int i = 0; i < tris.Length; i += 3)
        {
            Vector3 a = l[tris[i]], b = l[tris[i + 1]], c = l[tris[i + 2]];
            sum += Area(a, b, c);
            Vector3 centre = (a + b + c) / 3f;
            Assert.False(centre.x > 1f && centre.z > 1f, "triangle outside the L at " + centre);
        }
        Assert.Equal(3f, sum, 3);
        Assert.Equal(tris, new TriPoly().Patch(l));
    }

    [Fact]
    public void MarqueeKeepsTheObjectInsideAndLeavesTheOneOutside()
    {
        GameObject cam = new GameObject("marquee camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
        GameObject inside = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject outside = GameObject.CreatePrimitive(PrimitiveType.Cube);
        outside.transform.position = new Vector3(20, 0, 0);
        GameObject[] found = MeshOp.BoundsInMarquee(new Vector3(412, 250, 0), new Vector3(612, 450, 0), new[] { inside, outside });
        Assert.Equal(new[] { inside }, found);
        Object.Destroy(cam);
        Object.Destroy(inside);
        Object.Destroy(outside);
        PlayerLoop.Frame();
    }

    [Fact]
    public void TwoMaterialGroupsMakeOneMeshWithTwoSubmeshes()
    {
        GeometryBuffer buffer = new GeometryBuffer();
        buffer.PushObject("box");
        foreach (Vector3 v in new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) })
            buffer.PushVertex(v);
        buffer.PushMaterialGroup("wood");
        buffer.PushFace(new FaceIndices { vi = 0, vu = -1, vn = -1 });
        buffer.PushFace(new FaceIndices { vi = 2, vu = -1, vn = -1 });
        buffer.PushFace(new FaceIndices { vi = 1, vu = -1, vn = -1 });
        buffer.PushMaterialGroup("paint");
        buffer.PushFace(new FaceIndices { vi = 0, vu = -1, vn = -1 });
        buffer.PushFace(new FaceIndices { vi = 3, vu = -1, vn = -1 });
        buffer.PushFace(new FaceIndices { vi = 2, vu = -1, vn = -1 });
        Assert.True(buffer.PreProcessAndCheck(false));
        Assert.Equal(new[] { "wood", "paint" }, buffer.ReturnMaterialNames());
        GameObject go = new GameObject("box");
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        var mats = new Dictionary<string, Material> { { "wood", new Material(Shader.Find("Diffuse")) }, { "paint", new Material(Shader.Find("Specular")) } };
        buffer.PopulateMeshes(new[] { go }, mats);
        Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(2, mesh.subMeshCount);
        Assert.Equal(3, mesh.GetTriangles(0).Length);
        Assert.Equal(3, mesh.GetTriangles(1).Length);
        Assert.Equal(new[] { mats["wood"], mats["paint"] }, go.GetComponent<MeshRenderer>().sharedMaterials);
    }
}
