using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's drawing helpers (the meteor's dashed line, the planet's aiming line, the atlas animations, the
/// floating and letter-by-letter texts), each put on an object of its own in the player's scene and driven
/// through its own methods.
/// </summary>
public class RenderingWidgetsTests
{
    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    [Fact]
    public void LinesTakeNewColoursDrawNothingShorterThanADashAndMayBeDisabledBeforeTheirFirstPosition()
    {
        using (var game = new GameSession())
        {
            int mark = game.Log.Length;
            new GameObject("Aim").AddComponent<TargetLineRenderer>().enabled = false;
            new GameObject("Unset Dashes").AddComponent<DashedLineRenderer>().enabled = false;
            Assert.DoesNotContain("Exception", game.Log.Substring(mark));

            var dashes = new GameObject("Dashes").AddComponent<DashedLineRenderer>();
            var mesh = dashes.GetComponent<MeshFilter>().mesh;
            dashes.SetLineSize(1f, 1f);
            dashes.SetColors(Color.red, Color.red);
            dashes.SetPosition(Vector3.zero, new Vector3(0f, 0f, 10f));
            Assert.Equal(20, mesh.vertices.Length);
            Assert.All(mesh.colors32, c => Assert.Equal((Color32)Color.red, c));
            // The same length keeps the dash count: the colours just set must still reach the mesh.
            dashes.SetColors(Color.green, Color.green);
            dashes.SetPosition(Vector3.zero, new Vector3(0f, 0f, 10f));
            Assert.All(mesh.colors32, c => Assert.Equal((Color32)Color.green, c));

            // A plain (not smooth) line shorter than half a dash and its gap rounds to no dash at all.
            dashes.smoothLine = false;
            dashes.SetPosition(Vector3.zero, new Vector3(0f, 0f, 0.5f));
            Assert.Empty(mesh.vertices);
        }
    }
}
