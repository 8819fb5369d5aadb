// Stands in for the main scene (build index 1) of the Unity project: the world half, built in code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SceneWorld
{
    /// <summary>
    /// Builds the main scene and wakes it the way Unity loads a scene: every object is already active
    /// when the first Awake runs, and GalvoTix wakes first (its Awake reads Camera.main and the managers
    /// under it; the managers', the HUD's and the main camera's Awake/OnEnable read GalvoTix.instance).
    /// The roots are built under one inactive holder. Activating the holder wakes its SceneLoad, which
    /// lets the roots go one by one in this order: "[]GalvoTix", "Main Camera", the UI roots, the splash
    /// objects. Each root wakes as it reaches the top, while the roots still held are active for lookups.
    /// </summary>
    public static void Build()
    {
        var holder = new GameObject("[]Scene");
        holder.SetActive(false);

        Prefabs.Build();

        var roots = new List<GameObject>();
        roots.Add(BuildGalvoTix(holder.transform));
        roots.Add(BuildCameras(holder.transform));

        var before = new HashSet<GameObject>(EngineLoop.AllGameObjects);
        SceneUI.Build();
        foreach (var go in EngineLoop.AllGameObjects.ToList())
        {
            if (!before.Contains(go) && go.transform.parent == null && !go.IsAsset)
            {
                // SceneUI leaves its roots inactive; they wake with the rest.
                go.transform.SetParent(holder.transform, false);
                go.SetActive(true);
                roots.Add(go);
            }
        }

        roots.AddRange(BuildSplash(holder.transform));

        // The pool's start list, with the UI half's "Achievement Popup".
        Prefabs.Pool(SceneUI.AchievementPopupPrefab, 3);
        roots[0].GetComponentsInChildren<PoolManager>(true)[0].buffers = Prefabs.PoolBuffers();

        holder.AddComponent<SceneLoad>();
        holder.SetActive(true);
        Object.DestroyImmediate(holder);
    }

    /// <summary>"[]GalvoTix" and every manager as a child. The managers LoadTheGame switches on (and
    /// GUIManager, which GalvoTix.Awake switches on) start disabled; their objects are active, since
    /// GalvoTix.Awake finds them with GetComponentInChildren.</summary>
    static GameObject BuildGalvoTix(Transform holder)
    {
        var root = Make.Obj("[]GalvoTix", holder);
        Make.Add<GalvoTix>(root, g =>
        {
            g.qualityLevel = GalvoTix.Quality.Good;
            g.extraPreloadList = new string[0];
            g.cometPrefab = Prefabs.CometWrapper;
        });
        var t = root.transform;

        Make.Add<LogManager>(Make.Obj("Log Manager", t), l => { l.timeStamp = "0"; l.logFont = new GUIStyle(); });
        Make.Add<FlurryHelper>(Make.Obj("Flurry", t));
        Make.Add<InAppBillingHelper>(Make.Obj("In App Billing", t));

        var ads = Make.Obj("Ad Manager", t);
        Make.Add<AdManager>(ads, a => a.adColonyZoneIds = new[] { "ADCOLONY_ZONE_ID" });
        Make.Add<RevmobWrapper>(Make.Obj("Revmob", ads.transform), r => r.fullScreenAdChance = 0.2f);

        Make.Add<SaveLoadManager>(Make.Obj("Save Load Manager", t));
        Make.Add<ThreadManager>(Make.Obj("Thread Manager", t));
        Make.Disabled<GUIManager>(Make.Obj("GUI Manager", t));
        Make.Add<GameManager>(Make.Obj("Game Manager", t), g =>
        {
            g.majorVersion = "1.0";
            g.buildTimeStamp = "0";
            g.isVirgin = true;
            g.gravityColor = new Color(0.35f, 0.8f, 1f, 0.8f);
            g.gravityColor2 = new Color(0.35f, 0.8f, 1f, 0f);
            g.depletedColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
            g.depletedColor2 = new Color(0.5f, 0.5f, 0.5f, 0f);
            g.meteorColor1 = new Color(1f, 0.4f, 0.1f, 0.8f);
            g.meteorColor2 = new Color(1f, 0.8f, 0.2f, 0f);
            g.asteroidBonusPerAsteroid = 0;
        });
        Make.Disabled<AudioManager>(Make.Obj("Audio Manager", t), a => a.titleMusics = Art.Clips("Title Music 1", "Title Music 2"));
        Make.Disabled<PoolManager>(Make.Obj("Pool Manager", t));
        Make.Disabled<EffectManager>(Make.Obj("Effect Manager", t));
        Make.Disabled<PopupManager>(Make.Obj("Popup Manager", t));
        Make.Disabled<ScoreManager>(Make.Obj("Score Manager", t));

        var combo = Make.Obj("Combo Manager", t);
        Make.Disabled<ComboManager>(combo, c => c._comboList = Prefabs.ComboLevels());
        Make.Add<SequentialPitchSoundEffect>(combo, s =>
        {
            s.autoPlay = false;
            s.soundEffect = Art.Clip("Combo");
            s.minPitch = 1f;
            s.maxPitch = 3f;
            s.step = 0.1f;
        });
        Prefabs.ComboTexts(combo.transform);

        Make.Add<LanguageManager>(Make.Obj("Language Manager", t));
        Make.Add<ObjectivesManager>(Make.Obj("Objectives Manager", t));
        Make.Add<ShopManager>(Make.Obj("Shop Manager", t));

        // PerkManager puts the perks it makes under its first child.
        var perks = Make.Obj("Perk Manager", t);
        Make.Obj("Perks[]", perks.transform);
        Make.Disabled<PerkManager>(perks);

        var input = Make.Obj("Input Manager", t);
        // In front of the UI: the UI camera looks along +z from the origin, and the UI lies from z 4 on.
        var block = Make.Obj("Input Block", input.transform, new Vector3(0f, 0f, 3f));
        block.layer = 14;
        Make.Box(block, new Vector3(10000f, 10000f, 1f)).enabled = false;
        var selection = Make.Obj("Selection", input.transform, new Vector3(0f, 5f, 0f));
        var circle = Make.Obj("Circle", selection.transform);
        Make.Quad(circle);
        Make.Add<SetVertexColors>(circle, v => v.color = new Color32(255, 255, 255, 160));
        Make.Disabled<InputManager>(input, i => i.inputSound = Art.Clip("Input"));

        Make.Disabled<MapManager>(Make.Obj("Map Manager", t), m =>
        {
            m.blendMaterial = Prefabs.SpaceMaterial;
            m._textures = new Texture[0];
        });
        Make.Add<LevelManager>(Make.Obj("Level Manager", t));
        Make.Add<CustomizationManager>(Make.Obj("Customization Manager", t), c =>
        {
            c.cometObject = "cometObject";
            c.shatterObject = "shatterObject";
        });

        var tutorial = Make.Obj("Tutorial Manager", t);
        Prefabs.TutorialTexts(tutorial.transform);
        Make.Disabled<TutorialManager>(tutorial);

        Make.Add<SocialManager>(Make.Obj("Social Manager", t));
        Make.Add<SpawnManager>(Make.Obj("Spawn Manager", t));
        return root;
    }

    /// <summary>"Main Camera" (orthographic, looking down on the play plane y = 5, with CameraManager and
    /// the music AudioSource) and the cameras CameraManager finds by name: "Perspective" and "Clouds".</summary>
    static GameObject BuildCameras(Transform holder)
    {
        var main = Make.Obj("Main Camera", holder, new Vector3(0f, 10f, 0f));
        main.tag = "MainCamera";
        main.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        Make.Add<Camera>(main, c =>
        {
            c.orthographic = true;
            c.orthographicSize = 9f;
            c.nearClipPlane = 0.3f;
            c.farClipPlane = 100f;
            c.depth = 0f;
            c.cullingMask = ~((1 << 14) | (1 << 19) | (1 << 21));
        });
        Make.Sound(main, null, false).loop = true;
        Make.Add<CameraManager>(main, c =>
        {
            c.slowMotionRotateSpeed = 0.5f;
            c.slowMotionFollowSpeed = 0.5f;
            c._currentRotateSpeed = 2f;
            c._currentFollowSpeed = 2f;
        });

        var perspective = Make.Obj("Perspective", main.transform);
        Make.Add<Camera>(perspective, c =>
        {
            c.orthographic = false;
            c.fieldOfView = 45f;
            c.nearClipPlane = 0.3f;
            c.farClipPlane = 150f;
            c.depth = -1f;
        });

        var clouds = Make.Obj("Clouds", main.transform);
        Make.Add<Camera>(clouds, c =>
        {
            c.orthographic = false;
            c.fieldOfView = 60f;
            c.nearClipPlane = 0.3f;
            c.farClipPlane = 1000f;
            c.depth = -2f;
        });
        return main;
    }

    /// <summary>The splash: "SplashScreen" (DrawSplashScreen + GUITexture), "SplashBackground" and
    /// "BackgroundColor" (destroyed once the splash is done).</summary>
    static IEnumerable<GameObject> BuildSplash(Transform holder)
    {
        var background = Make.Obj("SplashBackground", holder, new Vector3(0.5f, 0.5f, -1f));
        Make.Add<GUITexture>(background, g => g.texture = Art.Texture("Splash Background"));

        var color = Make.Obj("BackgroundColor", holder, new Vector3(0.5f, 0.5f, -2f));
        Make.Add<GUITexture>(color, g => g.texture = Art.Texture("Background Color"));

        var splash = Make.Obj("SplashScreen", holder, new Vector3(0.5f, 0.5f, 0f));
        splash.transform.localScale = new Vector3(1f, 0.5f, 1f);
        Make.Add<GUITexture>(splash, g => g.texture = Art.Texture("Splash", 512, 256));
        Make.Add<DrawSplashScreen>(splash);
        return new[] { background, color, splash };
    }
}

/// <summary>Wakes the main scene's roots: lets each go to the top of the hierarchy in turn (it wakes there), while the
/// ones still held stay active, so every object can be found from the first Awake on.</summary>
public class SceneLoad : MonoBehaviour
{
    void Awake()
    {
        var roots = new List<Transform>();
        foreach (Transform child in transform)
            roots.Add(child);
        foreach (var root in roots)
            root.SetParent(null, true);
    }
}
