// Stands in for the Unity project's text and marker prefabs drawn by the UI camera over the world: the floating texts
// (Text2D), the combo and tutorial texts, the perk arrow, the tutorial markers and hands, and The End sequence.
using System.Collections.Generic;
using UnityEngine;
using AnimType = EZAnimation.ANIM_TYPE;
using Mode = EZAnimation.ANIM_MODE;

public static partial class Prefabs
{
    // ------------------------------------------------------------------ transitions

    /// <summary>One animation of a transition: its type and parameters.</summary>
    struct Step
    {
        /// <summary>
        /// Holds one animation's settings until Transition copies them, field by field, into an
        /// AnimParams of the transition being built.
        /// </summary>
        public AnimType type;
        public Mode mode;
        /// <summary>
        /// With Mode.FromTo, vec is the start value and vec2 the end value; every To or By call in
        /// this file passes Vector3.zero for vec2 and sets only vec.
        /// </summary>
        public Vector3 vec, vec2;
        /// <summary>
        /// Only fade steps need real colours. The tutorial's FadeIn is later edited to go from
        /// color (alpha 0) to color2 (white).
        /// </summary>
        public Color color, color2;
        public float duration, delay;
        public EZAnimation.EASING_TYPE easing;
    }

    /// <summary>
    /// Both colours start as white, as in Fade and Wait, so no Step built here keeps a struct's
    /// default colour of transparent black.
    /// </summary>
    static Step Anim(AnimType type, Mode mode, Vector3 vec, Vector3 vec2, float duration, float delay = 0f,
        EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear)
    {
        return new Step { type = type, mode = mode, vec = vec, vec2 = vec2, duration = duration, delay = delay, easing = easing, color = Color.white, color2 = Color.white };
    }

    /// <summary>
    /// Fades only the alpha: the target is white with alpha alphaTo. For example, Fade(0f, 0.4f,
    /// 0.6f) in ZibankSmall goes to fully transparent over 0.4 seconds after a 0.6-second delay.
    /// </summary>
    static Step Fade(float alphaTo, float duration, float delay = 0f)
    {
        return new Step { type = AnimType.FadeTextAlpha, mode = Mode.To, color = new Color(1f, 1f, 1f, alphaTo), color2 = Color.white, duration = duration, delay = delay };
    }

    /// <summary>
    /// A step that only takes time. Achievement, for example, scales in over 0.3 seconds and then
    /// waits 1.2 seconds.
    /// </summary>
    static Step Wait(float duration)
    {
        return new Step { type = AnimType.Wait, mode = Mode.To, duration = duration, color = Color.white, color2 = Color.white };
    }

    /// <summary>
    /// Builds two parallel arrays of equal length, where index i of each comes from steps[i]. With
    /// no steps, as in Transition("Rest"), both arrays are empty and the transition has no
    /// animations.
    /// </summary>
    static EZTransition Transition(string name, params Step[] steps)
    {
        var t = new EZTransition(name);
        t.animationTypes = new AnimType[steps.Length];
        t.animParams = new AnimParams[steps.Length];
        for (int i = 0; i < steps.Length; i++)
        {
            t.animationTypes[i] = steps[i].type;
            // Each AnimParams is constructed with its owning transition.
            t.animParams[i] = new AnimParams(t)
            {
                mode = steps[i].mode,
                vec = steps[i].vec,
                vec2 = steps[i].vec2,
                color = steps[i].color,
                color2 = steps[i].color2,
                duration = steps[i].duration,
                delay = steps[i].delay,
                easing = steps[i].easing,
            };
        }
        return t;
    }

    /// <summary>
    /// A uniform scale vector: V(1.6f) is (1.6, 1.6, 1.6).
    /// </summary>
    static Vector3 V(float s)
    {
        return new Vector3(s, s, s);
    }

    /// <summary>The animations of the floating texts (InGameHud.SpawnInGameText, combo texts, plunder scores).</summary>
    static EZTransition[] FloatingTextAnimations()
    {
        // Builds a new array and new transitions on every call, so each text prefab and the combo
        // factor container get objects of their own. FadeOut rises 0.6 units and fades out, both
        // over 1 second with no delay.
        return new[]
        {
            Transition("FadeOut", Anim(AnimType.Translate, Mode.By, new Vector3(0f, 0.6f, 0f), Vector3.zero, 1f), Fade(0f, 1f)),
            Transition("Achievement", Anim(AnimType.Scale, Mode.FromTo, V(0.2f), V(1f), 0.3f, 0f, EZAnimation.EASING_TYPE.BackOut), Wait(1.2f)),
            Transition("ScaleDown", Anim(AnimType.Scale, Mode.To, V(0f), Vector3.zero, 0.3f)),
            Transition("ZibankSmall", Anim(AnimType.Scale, Mode.FromTo, V(0.5f), V(1f), 0.2f), Fade(0f, 0.4f, 0.6f)),
            Transition("Bicik", Anim(AnimType.Scale, Mode.FromTo, V(1.3f), V(1f), 0.2f)),
            Transition("PunchScale", Anim(AnimType.Scale, Mode.FromTo, V(1.6f), V(1f), 0.25f, 0f, EZAnimation.EASING_TYPE.BackOut)),
            Transition("Flip", Anim(AnimType.Rotate, Mode.FromTo, new Vector3(0f, 90f, 0f), Vector3.zero, 0.3f)),
            Transition("Move", Anim(AnimType.Translate, Mode.By, Vector3.up, Vector3.zero, 0.8f)),
            Transition("ScaleDownX", Anim(AnimType.Scale, Mode.To, new Vector3(0f, 1f, 1f), Vector3.zero, 0.3f, 0.4f)),
            Transition("ScaleDownY", Anim(AnimType.Scale, Mode.To, new Vector3(1f, 0f, 1f), Vector3.zero, 0.3f, 0.4f)),
        };
    }

    /// <summary>A Text2D object: the Text2D on the root, its SpriteText on child 0 ("Text"), on the UI layer.</summary>
    static GameObject Text2DObject(GameObject root, EZTransition[] animations, Text2D.PoolMethod poolMethod, float characterSize)
    {
        // Both the root and its "Text" child go on the UI layer so the UI camera draws them.
        root.layer = UILayer;
        // Created before any other child, so "Text" is child 0. TutorialTexts relies on this when
        // it reaches the SpriteText through GetChild(0).
        var text = Make.Obj("Text", root.transform);
        text.layer = UILayer;
        Make.Add<SpriteText>(text, s =>
        {
            s.characterSize = characterSize;
            s.anchor = SpriteText.Anchor_Pos.Middle_Center;
            s.alignment = SpriteText.Alignment_Type.Center;
        });
        // Added after the "Text" child exists, with the transitions and pool method the caller
        // chose.
        Make.Add<Text2D>(root, t => { t.animations = animations; t.poolMethod = poolMethod; });
        return root;
    }

    /// <summary>The pooled floating texts: "GradientText", "StrokeText", "NeonText" (InGameHud.TextEffect names).</summary>
    static void BuildTexts()
    {
        // There are three text styles, each built with its own animation set and recycled and
        // disabled through the pool. StrokeText gets 10 copies and the other two get 8.
        foreach (var name in new[] { "GradientText", "StrokeText", "NeonText" })
        {
            // Make.Prefab already puts the root on the UI layer, and Text2DObject sets the same
            // layer again.
            var text = Text2DObject(Make.Prefab(name, null, UILayer), FloatingTextAnimations(), Text2D.PoolMethod.RecycleAndDisable, 0.6f);
            Pool(text, name == "StrokeText" ? 10 : 8);
        }
    }

    /// <summary>ComboManager's children: "Combo Text Container" (the combo name, letter by letter) and "Combo Factor
    /// Container" (the "12x" factor).</summary>
    public static void ComboTexts(Transform comboManager)
    {
        // Built under the live ComboManager transform passed in, not as an asset.
        var comboText = Make.Obj("Combo Text Container", comboManager);
        comboText.layer = UILayer;
        Make.Add<DynamicFontSizeSpriteText>(comboText, s =>
        {
            s.characterSize = 1.2f;
            s.anchor = SpriteText.Anchor_Pos.Middle_Center;
            s.alignment = SpriteText.Alignment_Type.Center;
        });
        // One transition for each named combo, with names matching the non-empty texts of
        // ComboLevels. Each letter scales from 0 to 1 in 0.25 seconds with BackOut, holds, then
        // fades out over 0.3 seconds after a 0.6-second delay.
        var letters = new List<EZTransition>();
        foreach (var combo in new[] { "apogee", "perigree", "star party", "big bang", "fusionider" })
            letters.Add(Transition(combo, Anim(AnimType.Scale, Mode.FromTo, V(0f), V(1f), 0.25f, 0f, EZAnimation.EASING_TYPE.BackOut), Wait(0.6f), Fade(0f, 0.3f, 0.6f)));
        // With 0.05 seconds between letters, the last letter of "star party" (10 characters)
        // starts 0.45 seconds after the first. preloadAmount 10 equals the length of the longest
        // names, "star party" and "fusionider".
        Make.Add<LetterByLetterSpriteText>(comboText, l =>
        {
            l.animations = letters.ToArray();
            l.poolMethod = Text2D.PoolMethod.DisableOnly;
            l.waitBeetweenLetters = 0.05f;
            l.preloadAmount = 10;
        });

        // The factor text reuses a fresh floating-text animation set, and its pool method only
        // disables it.
        var factor = Text2DObject(Make.Obj("Combo Factor Container", comboManager), FloatingTextAnimations(), Text2D.PoolMethod.DisableOnly, 1f);
        factor.layer = UILayer;
    }

    /// <summary>TutorialManager's children: "Tutorial Text" (cloned twice at start; the slide animations are aimed
    /// at its resting place by the code) and "TutorialArrow" (a panel with its "Arrow").</summary>
    public static void TutorialTexts(Transform tutorialManager)
    {
        // The order matters: the FadeIn edit below reaches its transition as animations[5], so
        // inserting or moving an entry ahead of it changes which transition is edited.
        var animations = new[]
        {
            Transition("CrashFromLeft", Anim(AnimType.Translate, Mode.FromTo, Vector3.zero, Vector3.zero, 0.4f, 0f, EZAnimation.EASING_TYPE.QuadraticOut)),
            Transition("PushFromLeft", Anim(AnimType.Translate, Mode.FromTo, Vector3.zero, Vector3.zero, 0.4f, 0f, EZAnimation.EASING_TYPE.Linear)),
            Transition("CrashFromTop", Anim(AnimType.Translate, Mode.FromTo, Vector3.zero, Vector3.zero, 0.4f, 0f, EZAnimation.EASING_TYPE.QuadraticOut)),
            Transition("PushFromTop", Fade(0f, 0.3f), Anim(AnimType.Translate, Mode.FromTo, Vector3.zero, Vector3.zero, 0.3f)),
            Transition("Reset", Anim(AnimType.Translate, Mode.To, Vector3.zero, Vector3.zero, 0f), Fade(1f, 0f)),
            Transition("FadeIn", Anim(AnimType.FadeTextAlpha, Mode.FromTo, Vector3.zero, Vector3.zero, 0.4f)),
            Transition("FadeOut", Fade(0f, 0.4f)),
            Transition("Bicik", Anim(AnimType.Scale, Mode.FromTo, V(1.2f), V(1f), 0.2f)),
            Transition("TranslateY", Anim(AnimType.Translate, Mode.By, new Vector3(0f, -1.5f, 0f), Vector3.zero, 0.4f)),
        };
        // FadeIn goes from transparent to opaque.
        animations[5].animParams[0].color = new Color(1f, 1f, 1f, 0f);
        animations[5].animParams[0].color2 = Color.white;
        // PoolMethod.None, because this text is owned by TutorialManager and not taken from the
        // pool.
        var text = Text2DObject(Make.Obj("Tutorial Text", tutorialManager), animations, Text2D.PoolMethod.None, 0.7f);
        // Starts hidden. GetChild(0) finds the SpriteText only because Text2DObject created "Text"
        // as the first child.
        text.transform.GetChild(0).GetComponent<SpriteText>().Hide(true);

        var arrowPanel = Make.Obj("TutorialArrow", tutorialManager);
        arrowPanel.layer = UILayer;
        Make.Add<UIPanel>(arrowPanel);
        var arrow = Make.Obj("Arrow", arrowPanel.transform);
        arrow.layer = UILayer;
        // "Loop" pulses the arrow; ShowTextWithArrow mirrors the scale of that transition's first animation.
        Make.Add<UIStateToggleBtn>(arrow, b =>
        {
            // The arrow has a single state, so its one transition list at index 0 belongs to
            // "Loop".
            b.states = new[] { new ToggleStateInfo("Loop") };
            // Scales from 1 to 1.15 over 0.4 seconds.
            b.transitions = new[] { new EZTransitionList(Transition("Loop", Anim(AnimType.Scale, Mode.FromTo, V(1f), V(1.15f), 0.4f))) };
            b.GetComponent<MeshRenderer>().sharedMaterial = Art.Material("Tutorial Arrow");
        });
        // The arrow's label, anchored and filled by ShowTextWithArrow.
        var arrowLabel = Make.Obj("Text", arrowPanel.transform);
        arrowLabel.layer = UILayer;
        // A small label with no anchor or alignment set here.
        Make.Add<SpriteText>(arrowLabel, s => s.characterSize = 0.4f);
    }

    // ------------------------------------------------------------------ markers

    /// <summary>"Perk Arrow": points from the screen edge to a pickup off screen, or circles it once visible
    /// (states named after DirectionArrow.States).</summary>
    static void BuildPerkArrow()
    {
        var arrow = Make.Prefab("Perk Arrow", null, UILayer);
        Make.Add<UIStateToggleBtn>(arrow, b =>
        {
            // Four pointing states followed by four circling states in the same order, so state i
            // + 4 is the circling form of state i.
            b.states = new[]
            {
                new ToggleStateInfo("Rage"), new ToggleStateInfo("ThickGlacier"), new ToggleStateInfo("Magneto"), new ToggleStateInfo("Rare"),
                new ToggleStateInfo("RageCircle"), new ToggleStateInfo("ThickGlacierCircle"), new ToggleStateInfo("MagnetoCircle"), new ToggleStateInfo("RareCircle"),
            };
            b.GetComponent<MeshRenderer>().sharedMaterial = Art.Material("Perk Arrow");
        });
        // Both behaviours begin disabled, so the arrow neither follows nor circles anything until
        // one is switched on.
        Make.Disabled<SnapToGameObject>(arrow);
        Make.Disabled<RotateAround>(arrow);
        Make.Add<DirectionArrow>(arrow);
        // Four arrows, the same number as the pickup kinds BuildPickups pools one of each.
        Pool(arrow, 4);
    }

    /// <summary>The tutorial markers: "TutorialCircle" (pooled), "Prefabs/Tutorial/TutorialTutorCircle" and the hands
    /// "Prefabs/Tutorial/DoubleTap", "TripleTouch", "DoubleTouch".</summary>
    static void BuildTutorial()
    {
        var circle = Make.Prefab("TutorialCircle", null, UILayer);
        Make.Add<UIStateToggleBtn>(circle, b =>
        {
            // Show grows from 0 to 2.3 with BackOut in 0.3 seconds. Blink then eases from 2.3 back
            // to 2 in 0.5 seconds. The state names match their transitions by index.
            b.states = new[] { new ToggleStateInfo("Show"), new ToggleStateInfo("Blink") };
            b.transitions = new[]
            {
                new EZTransitionList(Transition("Show", Anim(AnimType.Scale, Mode.FromTo, V(0f), V(2.3f), 0.3f, 0f, EZAnimation.EASING_TYPE.BackOut))),
                new EZTransitionList(Transition("Blink", Anim(AnimType.Scale, Mode.FromTo, V(2.3f), V(2f), 0.5f))),
            };
            b.GetComponent<MeshRenderer>().sharedMaterial = Art.Material("Tutorial Circle");
        });
        var inner = Make.Obj("Circle", circle.transform);
        inner.layer = UILayer;
        Make.Add<UIStateToggleBtn>(inner, b => b.GetComponent<MeshRenderer>().sharedMaterial = Art.Material("Tutorial Circle Inner"));
        // The label sits under the inner "Circle", not directly under the root.
        var label = Make.Obj("control_text", inner.transform);
        label.layer = UILayer;
        Make.Add<SpriteText>(label, s => { s.characterSize = 0.4f; s.alignment = SpriteText.Alignment_Type.Center; });
        Make.Add<SnapToGameObject>(circle);
        // One colour for each kind of tutorial target the circle marks.
        Make.Add<TutorialCircle>(circle, c =>
        {
            c.tapColor = new Color(0.3f, 0.8f, 1f);
            c.destroyColor = new Color(1f, 0.3f, 0.2f);
            c.dragColor = new Color(0.4f, 1f, 0.4f);
            c.richColor = new Color(1f, 0.85f, 0.2f);
            c.asteroidColor = new Color(0.8f, 0.5f, 1f);
        });
        // Two circles are pooled at the start.
        Pool(circle, 2);

        var tutor = Make.ResourcePrefab("Prefabs/Tutorial/TutorialTutorCircle", null, UILayer);
        foreach (var name in new[] { "Inner Circle", "Outer Circle" })
        {
            var ring = Make.Obj(name, tutor.transform);
            ring.layer = UILayer;
            var mesh = Art.Mesh(name);
            mesh.vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f) };
            // Every corner gets a white vertex colour.
            mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            Make.Add<MeshFilter>(ring, f => f.sharedMesh = mesh);
            Make.Add<MeshRenderer>(ring, r => r.sharedMaterial = Art.Material(name));
            Make.Add<Text2D>(ring, t =>
            {
                t.poolMethod = Text2D.PoolMethod.None;
                // Pulse grows from 1 to 1.15 over 0.4 seconds, and its second step starts at 0.4
                // seconds and shrinks back, so one pulse lasts 0.8 seconds.
                t.animations = new[]
                {
                    Transition("Bicik", Anim(AnimType.Scale, Mode.FromTo, V(1.2f), V(1f), 0.2f)),
                    Transition("Pulse", Anim(AnimType.Scale, Mode.FromTo, V(1f), V(1.15f), 0.4f), Anim(AnimType.Scale, Mode.FromTo, V(1.15f), V(1f), 0.4f, 0.4f)),
                    Transition("Done", Anim(AnimType.Scale, Mode.FromTo, V(1f), V(1.5f), 0.5f)),
                    Transition("Full", Anim(AnimType.Scale, Mode.FromTo, V(0.8f), V(1f), 0.25f)),
                };
            });
        }
        Make.Add<TutorialTutorCircle>(tutor, c =>
        {
            c.rotate = 45f;
            // Each outcome has an outside colour at alpha 0.8 and an inside colour at alpha 0.4.
            c.outsideDoneColor = new Color(0.4f, 1f, 0.4f, 0.8f);
            c.insideDoneColor = new Color(0.4f, 1f, 0.4f, 0.4f);
            c.outsideThrowColor = new Color(1f, 0.85f, 0.2f, 0.8f);
            c.insideThrowColor = new Color(1f, 0.85f, 0.2f, 0.4f);
            c.outsideDeadColor = new Color(1f, 0.2f, 0.2f, 0.8f);
            c.insideDeadColor = new Color(1f, 0.2f, 0.2f, 0.4f);
        });

        // DoubleTap has 2 waves, TripleTouch has 3, and only DoubleTouch gets the swipe line.
        Hand("DoubleTap", 2, false);
        Hand("TripleTouch", 3, false);
        Hand("DoubleTouch", 2, true);
    }

    /// <summary>A tutorial hand: "Hand" taps (state 1) while the "Waves" ring out; DoubleTouch also shows a swipe line.</summary>
    static void Hand(string name, int waves, bool line)
    {
        var hand = Make.ResourcePrefab("Prefabs/Tutorial/" + name, null, UILayer);
        var handSprite = Make.Obj("Hand", hand.transform);
        handSprite.layer = UILayer;
        // The hand presses down from scale 1 to 0.85 in 0.35 seconds when it switches to state 1.
        ToggleSprite(handSprite, "Hand", Anim(AnimType.Scale, Mode.FromTo, V(1f), V(0.85f), 0.35f));
        var waveGroup = Make.Obj("Waves", hand.transform);
        waveGroup.layer = UILayer;
        for (int i = 0; i < waves; i++)
        {
            // Waves are spaced 0.4 units apart along x. With 3 waves they sit at x = 0, 0.4 and
            // 0.8.
            var wave = Make.Obj("Wave " + i, waveGroup.transform, new Vector3(0.4f * i, 0f, 0f));
            wave.layer = UILayer;
            ToggleSprite(wave, "Wave", Anim(AnimType.Scale, Mode.FromTo, V(0.2f), V(1.2f), 0.5f));
        }
        if (line)
        {
            var swipe = Make.Obj("Swipe Line", hand.transform);
            swipe.layer = UILayer;
            Make.Add<UIStateToggleBtn>(swipe, b =>
            {
                // The swipe line has a single "Idle" state.
                b.states = new[] { new ToggleStateInfo("Idle") };
                b.GetComponent<MeshRenderer>().sharedMaterial = Art.Material("Swipe Line");
            });
            var bar = Make.Obj("Bar", swipe.transform);
            bar.layer = UILayer;
            Make.Add<UISlider>(bar, s => s.GetComponent<MeshRenderer>().sharedMaterial = Art.Material("Swipe Bar"));
            // TutorialLine sits on the same object as the swipe line's toggle, above the "Bar"
            // slider child.
            Make.Add<TutorialLine>(swipe);
        }
        Make.Add<TutorialHand>(hand);
    }

    /// <summary>A two-state sprite (0 = rest, 1 = animate) with a material of its own.</summary>
    static void ToggleSprite(GameObject go, string material, Step animation)
    {
        // The states and transitions line up by index. Rest uses a transition with no animations,
        // and Play runs the given step.
        Make.Add<UIStateToggleBtn>(go, b =>
        {
            b.states = new[] { new ToggleStateInfo("Rest"), new ToggleStateInfo("Play") };
            b.transitions = new[] { new EZTransitionList(Transition("Rest")), new EZTransitionList(Transition("Play", animation)) };
            b.GetComponent<MeshRenderer>().sharedMaterial = Art.Material(material);
        });
    }

    // ------------------------------------------------------------------ The End

    /// <summary>The ending sequence LevelManager loads after the fourth level: "Prefabs/The End/[]TheEnd" (TheEnd,
    /// enabled by its loader, with three story lines told letter by letter), "Comet Planet", "Comet Planet Shatter"
    /// and "Explosion.EndGame".</summary>
    static void BuildTheEnd()
    {
        var theEnd = Make.ResourcePrefab("Prefabs/The End/[]TheEnd", null, 0);
        for (int i = 0; i < 3; i++)
        {
            // Three lines stacked 1.5 units apart at y = 1.5, 0 and -1.5, all 97 units deep.
            var line = Make.Obj("Line " + i, theEnd.transform, new Vector3(0f, 1.5f - 1.5f * i, 97f));
            line.layer = UILayer;
            Make.Add<DynamicFontSizeSpriteText>(line, s =>
            {
                s.characterSize = 0.8f;
                s.anchor = SpriteText.Anchor_Pos.Middle_Center;
                s.alignment = SpriteText.Alignment_Type.Center;
            });
            Make.Add<LetterByLetterSpriteText>(line, l =>
            {
                l.poolMethod = Text2D.PoolMethod.None;
                // At 0.08 seconds between letters, a 20-letter line takes 1.52 seconds to start
                // its last letter.
                l.waitBeetweenLetters = 0.08f;
                l.animations = new[]
                {
                    Transition("Story", Anim(AnimType.Translate, Mode.By, Vector3.zero, Vector3.zero, 0.5f),
                        Anim(AnimType.Translate, Mode.FromTo, Vector3.zero, Vector3.zero, 0.5f, 0f, EZAnimation.EASING_TYPE.QuadraticOut)),
                };
            });
        }
        // TheEnd is added last, after its three lines exist, and starts disabled.
        Make.Disabled<TheEnd>(theEnd);

        // The tag is given as "Untagged" here rather than left null as in most other prefabs.
        var planet = Make.ResourcePrefab("Prefabs/The End/Comet Planet", "Untagged", GameplayLayer);
        planet.transform.localScale = V(3f);
        Make.Model(planet);
        Make.Sphere(planet, 0.5f);
        Make.Body(planet, 10f);
        // The comet planet crushes what runs into it.
        Make.Add<Obstacles>(planet, o => Destructible(o, 1, 999, "Explosion.Planet", 30f, 0f, 0f));
        // Three plain model children for the planet's visual layers.
        foreach (var part in new[] { "lightRays", "core", "planetSurface" })
            Make.Model(Make.Obj(part, planet.transform));
        // The spark particles loop, but their emission starts switched off.
        Make.Particles(Make.Obj("brakeSpark", planet.transform), 1f, true).enableEmission = false;
        var stardust = Make.Obj("Stardust", planet.transform);
        Make.Model(stardust);
        Make.Add<TheEndTextAnimation>(stardust, a => { a.spawnSound = Art.Clip("Stardust Spawn"); a.vanishSound = Art.Clip("Stardust Vanish"); });

        var shatter = Make.ResourcePrefab("Prefabs/The End/Comet Planet Shatter", null, 0);
        shatter.transform.localScale = V(3f);
        // The shard counter runs across both bursts, so the names go from shard0 to shard35.
        int shard = 0;
        foreach (var burst in new[] { "First Burst", "Second Burst" })
        {
            var group = Make.Obj(burst, shatter.transform);
            for (int i = 0; i < 18; i++, shard++)
            {
                // Each shard sits on a circle of radius 0.3 at an angle of shard radians. Shard 1,
                // for example, is at about (0.162, 0, 0.252).
                var piece = Make.Obj("shard" + shard, group.transform, new Vector3(Mathf.Cos(shard) * 0.3f, 0f, Mathf.Sin(shard) * 0.3f));
                piece.transform.localScale = V(0.2f);
                Make.Model(piece);
                Make.Box(piece, Vector3.one);
                Make.Body(piece, 0.2f);
            }
        }
        // The two forces differ tenfold: 300 and 3000.
        Make.Add<CometPlanetShatter>(shatter, c => { c.force1 = 300f; c.force2 = 3000f; });

        var explosion = Make.ResourcePrefab("Prefabs/The End/Explosion.EndGame", null, 0);
        Make.Particles(explosion, 3f, false);
        // Unlike the pooled effects that Effect builds, this one is registered for Resources.Load
        // and not added to the pool list, and it turns on destroy on its ParticlePool.
        Make.Add<ParticlePool>(explosion, p => p.destroy = true);
    }
}
