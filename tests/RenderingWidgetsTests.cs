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

    static Vector2[] Uvs(float u)
    {
        return new[] { new Vector2(u, 0f), new Vector2(u + 0.25f, 0f), new Vector2(u, 1f), new Vector2(u + 0.25f, 1f) };
    }

    /// <summary>An object drawn by a skinned renderer with the given mesh asset, and its atlas reader
    /// (playing forever, kept at the end), not yet awake.</summary>
    static T Animated<T>(string name, Mesh asset, System.Action<T> frames) where T : AtlasReaderBase
    {
        var go = Inactive(name);
        go.AddComponent<SkinnedMeshRenderer>().sharedMesh = asset;
        var reader = go.AddComponent<T>();
        reader.loopCount = -1;
        reader.destroyInTheEnd = false;
        frames(reader);
        go.SetActive(true);
        return reader;
    }

    [Fact]
    public void AtlasAnimationsDrawOnTheirOwnMeshTakeEachFramesScaleAndGoOnAfterTheGameClockStood()
    {
        using (var game = GameSession.AtMenu())
        {
            var asset = new Mesh { uv = Uvs(0f) };
            var plain = Animated<TextureAtlasReader>("Plain A", asset, r => r.frames = new[] { new TextureAtlasReader.Frame { uvs = Uvs(0.25f) }, new TextureAtlasReader.Frame { uvs = Uvs(0.5f) } });
            var other = Animated<TextureAtlasReader>("Plain B", asset, r => r.frames = plain.frames);
            var irregular = Animated<IrregularAtlasReader>("Irregular", asset, r => r.frames = new[]
            {
                new IrregularAtlasReader.Frame { uvs = Uvs(0.25f), scale = Vector3.one },
                new IrregularAtlasReader.Frame { uvs = Uvs(0.5f), scale = new Vector3(2f, 1f, 3f) },
            });

            // Each object shows its own frame; the shared mesh asset keeps its own UVs.
            plain.SetFrame(0);
            other.SetFrame(1);
            irregular.SetFrame(1);
            Assert.Equal(Uvs(0f), asset.uv);
            Assert.Equal(Uvs(0.25f), plain.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv);
            Assert.Equal(Uvs(0.5f), other.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv);
            Assert.Equal(new Vector3(2f, 1f, 3f), irregular.transform.localScale);

            // The game clock stands still for a while, then runs again: both animations go on.
            plain.Play();
            irregular.Play();
            game.Frames(3);
            Time.timeScale = 0f;
            game.Frames(10);
            Time.timeScale = 1f;
            game.Frames(1);
            var shown = new[] { plain.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv[0], irregular.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv[0] };
            game.Frames(4);
            Assert.NotEqual(shown[0], plain.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv[0]);
            Assert.NotEqual(shown[1], irregular.GetComponent<SkinnedMeshRenderer>().sharedMesh.uv[0]);
        }
    }

    static EZTransition[] Pop()
    {
        var pop = new EZTransition("Pop") { animationTypes = new[] { EZAnimation.ANIM_TYPE.Wait } };
        pop.animParams = new[] { new AnimParams(pop) { mode = EZAnimation.ANIM_MODE.To, duration = 0.1f } };
        return new[] { pop };
    }

    static LetterByLetterSpriteText Letters(string name, bool preload)
    {
        var go = Inactive(name);
        var letters = go.AddComponent<LetterByLetterSpriteText>();
        letters.animations = Pop();
        letters.preloadLetters = preload;
        letters.waitBeetweenLetters = 0f;
        go.SetActive(true);
        return letters;
    }

    [Fact]
    public void TextsPlayTheirFirstAnimationWhenNoneIsNamedAndLettersHideWhatTheLastTextLeftOver()
    {
        using (var game = GameSession.AtMenu())
        {
            var go = Inactive("Floating");
            go.AddComponent<SpriteText>();
            var floating = go.AddComponent<Text2D>();
            floating.animations = Pop();
            floating.poolMethod = Text2D.PoolMethod.None;
            go.SetActive(true);
            bool completed = false;
            floating.OnAnimationCompleted += () => completed = true;
            floating.PlayAnimation();
            game.Frames(15);
            Assert.True(completed);

            // Ten preloaded letters all shown, then a text as long with two spaces: its two unused letters hide.
            var letters = Letters("Letters", true);
            letters.SetText("abcdefghij");
            letters.PlayAnimation("Pop");
            game.Frames(30);
            Assert.False(letters.transform.GetChild(9).GetComponent<SpriteText>().IsHidden);
            letters.SetText("ab cd efgh");
            Assert.True(letters.transform.GetChild(8).GetComponent<SpriteText>().IsHidden);
            Assert.True(letters.transform.GetChild(9).GetComponent<SpriteText>().IsHidden);

            // Without preloaded letters, the text makes its own.
            var made = Letters("Made Letters", false);
            made.SetText("ab");
            Assert.Equal(2, made.transform.childCount);
        }
    }
}
