/*
 * Builds the game's small UI components inside a running menu session and checks their effect on
 * transforms, events and mesh colours. Each test adds a component to a fresh GameObject and sets
 * its fields, then either calls its methods or lets frames run. The sizer test measures its
 * results with ScreenSize, which projects a collider's box through the perspective camera.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The game's small UI pieces (GuiElementSizer, RotatingProgressBar, ScalablePopupBox, SetColorByTheme), each
/// made as a component inside the player's scene and driven through its own methods and frames.
/// </summary>
public class UIWidgetsTests
{
    /// <summary>Width and height on screen of the collider's box seen by the perspective camera.</summary>
    static Vector2 ScreenSize(GameObject go)
    {
        var camera = GalvoTix.CameraManager.PerspectiveCamera;
        Bounds b = go.collider.bounds;
        // Corners are projected at z 0, the plane the test elements lie on, and Abs keeps the size
        // positive whichever corner lands lower.
        Vector3 lo = camera.WorldToScreenPoint(new Vector3(b.min.x, b.min.y, 0f)), hi = camera.WorldToScreenPoint(new Vector3(b.max.x, b.max.y, 0f));
        return new Vector2(Mathf.Abs(hi.x - lo.x), Mathf.Abs(hi.y - lo.y));
    }

    static GameObject Sized(GameSession game, float width, float height, GuiElementSizer.Alignment alignTo)
    {
        var go = new GameObject("Sized");
        go.AddComponent<BoxCollider>().size = new Vector3(width, height, 0.1f);
        go.AddComponent<GuiElementSizer>().alignTo = alignTo;
        // One frame lets the sizer act before the caller measures.
        game.Frames(1);
        return go;
    }

    [Fact]
    public void GuiElementSizerFillsNinetyPercentOfTheAlignedSideAndFallsBackWhenTheOtherSideOverflows()
    {
        using (var game = GameSession.AtMenu())
        {
            // A GUI element in front of the perspective camera, which looks along z.
            var camera = GalvoTix.CameraManager.PerspectiveCamera.transform;
            // Detached so the position and rotation below are in world space and no parent moves
            // the camera.
            camera.parent = null;
            camera.position = new Vector3(0f, 0f, -10f);
            camera.rotation = Quaternion.identity;
            // Expected on-screen sizes: for a 1080-pixel-high screen, tall is 1080 × 0.9 / 0.95 ≈
            // 1023.2. Precision 0 in the asserts compares them rounded to whole pixels.
            float tall = Screen.height * 0.9f / 0.95f, wide = Screen.width * 0.9f / 0.95f;

            var square = Sized(game, 1f, 1f, GuiElementSizer.Alignment.Height);
            Assert.True(square.transform.localScale.x > 0f && square.transform.localScale.y > 0f, "scale " + square.transform.localScale);
            Assert.Equal(tall, ScreenSize(square).y, 0);

            // Scaled to the height it would be wider than the screen: the width limits it.
            var banner = Sized(game, 4f, 1f, GuiElementSizer.Alignment.Height);
            Assert.Equal(wide, ScreenSize(banner).x, 0);

            // Scaled to the width it would be taller than the screen: the height limits it.
            var column = Sized(game, 1f, 4f, GuiElementSizer.Alignment.Width);
            Assert.Equal(tall, ScreenSize(column).y, 0);
        }
    }

    [Fact]
    public void RotatingProgressBarFillsWhenItsIncrementsReachOrPassTheMaximum()
    {
        using (var game = GameSession.AtMenu())
        {
            var bar = new GameObject("Bar").AddComponent<RotatingProgressBar>();
            bar.initialMax = 10f;
            bar.Max = 10f;
            int filled = 0;
            bar.OnBarFilled += () => filled++;

            bar.AddProgress(3f);
            bar.AddProgress(3f);
            bar.AddProgress(5f);
            // 3 + 3 + 5 = 11 passes the maximum of 10, yet the event fires once and Value stays at
            // 10, not 11.
            Assert.Equal(1, filled);
            Assert.Equal(10f, bar.Value);
            // A full bar sits 90 degrees below initialZ; DeltaAngle maps the Euler angle into
            // -180..180 so the comparison holds across the 0/360 wrap.
            Assert.Equal(bar.initialZ - 90f, Mathf.DeltaAngle(0f, bar.transform.rotation.eulerAngles.z), 2);

            bar.autoReset = true;
            bar.ResetProgress();
            // A hundred steps of 0.1 add up to about 10 with float rounding, and exactly one more
            // fill is expected from them.
            for (int i = 0; i < 100; i++)
                bar.AddProgress(0.1f);
            Assert.Equal(2, filled);
        }
    }

    [Fact]
    public void ACentredPopupBoxMovesItsTextUpWithTheBox()
    {
        using (var game = GameSession.AtMenu())
        {
            var box = new GameObject("Popup");
            foreach (var name in new[] { "Top", "Middle", "Bottom" })
                new GameObject(name).AddComponent<BoxCollider>().transform.parent = box.transform;
            new GameObject("control_text").AddComponent<SpriteTextExtended>().transform.parent = box.transform;
            new GameObject("continue_text").AddComponent<SpriteText>().transform.parent = box.transform;
            box.AddComponent<UIPanel>();
            var popup = box.AddComponent<ScalablePopupBox>();
            // The Top, Middle and Bottom boxes, the two texts and the UIPanel give the popup its
            // children; Top and control_text are the ones measured.
            Transform top = box.transform.FindChild("Top"), text = box.transform.FindChild("control_text");

            popup.Show("Hello");
            // Offset of the text from Top under the default alignment, kept to compare after
            // centring.
            float atTop = text.localPosition.y - top.localPosition.y;
            popup.alignBy = ScalablePopupBox.Alignment.Center;
            popup.Show("Hello");
            Assert.True(top.localPosition.y > 0f);
            // Centring raises the box above its origin and the text moves with it, keeping the
            // same offset from Top to three decimals.
            Assert.Equal(atTop, text.localPosition.y - top.localPosition.y, 3);
        }
    }

    [Fact]
    public void SetColorByThemeColoursTheMeshOnItsFirstEnableInTheFirstTheme()
    {
        using (var game = GameSession.AtMenu())
        {
            Assert.Equal(LevelManager.Theme.Classic, GalvoTix.Level.CurrentTheme);
            var model = new GameObject("Model");
            // Inactive until the colours are set, so the component's first enable already sees
            // them.
            model.SetActive(false);
            model.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[3] };
            var themed = model.AddComponent<SetColorByTheme>();
            themed.color = new[] { new Color32(220, 220, 255, 255), new Color32(255, 170, 120, 255), new Color32(170, 255, 140, 255), new Color32(150, 200, 255, 255) };
            model.SetActive(true);
            Assert.Equal(3, model.GetComponent<MeshFilter>().mesh.colors32.Length);
            // With the Classic theme, asserted at the start, each of the three vertices gets the
            // first of the four colours.
            Assert.All(model.GetComponent<MeshFilter>().mesh.colors32, c => Assert.Equal(themed.color[0], c));
        }
    }
}
