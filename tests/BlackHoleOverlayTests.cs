using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 25: a flaring black hole kills the comet; `show` prints LogManager's debug overlay.</summary>
public class BlackHoleOverlayTests
{
    [Fact]
    public void TheCometFlyingIntoABlackHolesFlareDiesOfIt()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            // Taken from the pool by name as SpawnManager does, lying along the comet's path where the comet
            // is when the flare's trigger comes on (after 3.1 s).
            var velocity = OuterComet.rigidBodyInstance.velocity;
            Assert.NotNull(GalvoTix.Pool.GetObjectForName("HyperNova", true, OuterComet.transformInstance.position + velocity * 3.6f,
                Quaternion.LookRotation(velocity, Vector3.up), GameObject.Find("[]SpawnedObjects").transform));
            Assert.True(game.FramesUntil(GalvoTix.States.KillCam, 200));
            Assert.Contains("Dead {killer=FlaringBlackHole", game.Log);
            Assert.Contains("KillCam {previousState=Playing}", game.Log);
        }
    }

    static GameObject Rock(Vector3 at)
    {
        var rock = new GameObject("Rock");
        rock.tag = "Asteroid";
        rock.AddComponent<SphereCollider>().radius = 0.3f;
        rock.AddComponent<Rigidbody>().isKinematic = true;
        rock.AddComponent<MeshRenderer>();
        rock.AddComponent<Asteroid>().maximumHp = 1;
        rock.transform.position = at;
        return rock;
    }

    [Fact]
    public void AFlareBreaksWhatLiesInItAlongItsAxisAndNothingBeyondIt()
    {
        using (var game = GameSession.AtMenu())
        {
            // The pooled flare is handed out once along x, and again along z.
            Vector3 at = OuterComet.transformInstance.position + new Vector3(60f, 0f, 0f);
            var hole = GalvoTix.Pool.GetObjectForName("HyperNova", true, at, Quaternion.LookRotation(Vector3.right, Vector3.up), null);
            Assert.True(game.FramesUntil(() => !hole.activeSelf, 300));
            Assert.Same(hole, GalvoTix.Pool.GetObjectForName("HyperNova", true, at, Quaternion.LookRotation(Vector3.forward, Vector3.up), null));
            // The flare is 12 long: one rock in it, one 20 ahead of its centre.
            var inside = Rock(at + new Vector3(0f, 0f, 3f));
            var beyond = Rock(at + new Vector3(0f, 0f, 20f));
            // Looked at as the sweep ends, before the flare's own trigger comes into play.
            Assert.True(game.FramesUntil(() => hole.collider.enabled, 120));
            Assert.False(inside.collider.enabled, "the rock in the flare breaks");
            Assert.True(beyond.collider.enabled, "the rock beyond the flare stays");
        }
    }

    [Fact]
    public void ShowPrintsTheDebugOverlayOfTheLastFrame()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun(90);
            var shown = game.Show().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("GUI: ")).ToList();
            Assert.Equal(new[] { "GUI: TIMESTAMP : 0", "GUI: Game Speed : " + GalvoTix.Level.SpeedMultiplier,
                "GUI: Comet Speed : " + OuterComet.rigidBodyInstance.velocity.magnitude }, shown.Where(l => !l.StartsWith("GUI: Heap : ")));
            Assert.Single(shown, l => l.StartsWith("GUI: Heap : "));
            Assert.True(OuterComet.rigidBodyInstance.velocity.magnitude > 1f);
        }
    }
}
