// The project's own pieces run in this process on the engine stand-in: colours and the outline triangulation.
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the project's LAB colour conversion against white, black and pure red, and a round trip
/// back to RGB, then checks that the outline triangulation splits a concave L into triangles that
/// all stay inside it and add up to its area.
/// </summary>
public class EngineTests
{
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
        // Pure red is checked by ranges only: strongly positive a, with lightness between 45 and
        // 60.
        Assert.True(red.a > 60f && red.l > 45f && red.l < 60f, red.ToString());
        Color c = new Color(0.2f, 0.6f, 0.9f), back = LABColor.FromColor(c).ToColor();   // to LAB and back as itself
        Assert.True(System.Math.Abs(back.r - c.r) < 0.002f && System.Math.Abs(back.g - c.g) < 0.002f && System.Math.Abs(back.b - c.b) < 0.002f, c + " came back as " + back);
    }

    static float Area(Vector3 a, Vector3 b, Vector3 c)
    {
        // Half the cross product's length is the triangle's area, for example 0.5 for the corners
        // (0,0,0), (1,0,0) and (0,0,1).
        return Vector3.Cross(b - a, c - a).magnitude / 2f;
    }

    [Fact]
    public void ConcaveOutlineTriangulatesInsideItself()
    {
        // An L: 2 x 2 with the 1 x 1 corner at (1..2, 1..2) cut away, area 3.
        Vector3[] l = { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, 2), new Vector3(0, 0, 2) };
        int[] tris = MeshOp.TripolyTriangulate(l);
        // Six corners give six minus two, that is four triangles, so 12 indices.
        Assert.Equal(12, tris.Length);
        float sum = 0;
        for (int i = 0; i < tris.Length; i += 3)
        {
            Vector3 a = l[tris[i]], b = l[tris[i + 1]], c = l[tris[i + 2]];
            sum += Area(a, b, c);
            Vector3 centre = (a + b + c) / 3f;
            // A centre past x 1 and z 1 would lie in the cut-away square.
            Assert.False(centre.x > 1f && centre.z > 1f, "triangle outside the L at " + centre);
        }
        // Gaps or overlaps would move the total away from 3.
        Assert.Equal(3f, sum, 3);
    }
}
