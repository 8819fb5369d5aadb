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
