// Stands in for the Unity project's prefabs (assets): the comet, the themed planets, the spawnables, pickups, resources,
// effects and the Resources paths the world code loads, each with the components, tags and layers the code reads.
using System.Collections.Generic;
using UnityEngine;

public static partial class Prefabs
{
    /// <summary>Layer of the spawnables' bodies: the default one, as the spawner's free-spot check (mask 9 =
    /// layers 0 and 3) must see them by tag.</summary>
    public const int GameplayLayer = 0;
    /// <summary>Layer of what a touch, a push and the shock wave find (touch areas, asteroids): 9, the one layer
    /// that InputManager/AutoPilot (9 and 20) and MosesOfTheUniverse (9 only) all read.</summary>
    public const int TouchLayer = 9;
    /// <summary>Layer the UI camera draws.</summary>
    public const int UILayer = 14;

    static readonly string[] Themes = { "Classic", "Lava", "Toxic", "Electric" };
    static readonly string[] ThemePacks = { "themeClassic", "themeSteamPunk", "themeAlien" };
    static readonly string[] CometStyles = { "cometClassic", "cometPanStarrs", "cometSteamPunk", "cometAlien", "cometGGJ" };
    static readonly string[] TailStyles = { "tailClassic", "tailPanStarrs", "tailAlien", "tailSteamPunk", "tailGGJ" };
    static readonly string[] PerkTails = { "tailNoHurry", "tailThickGlacier", "tailRage", "tailMagneto", "tailHeadStart" };

    /// <summary>GalvoTix.cometPrefab: "[]Comet Wrapper", the OuterComet the player steers.</summary>
    public static GameObject CometWrapper;
    /// <summary>MapManager.blendMaterial, also the material of the space tiles.</summary>
    public static Material SpaceMaterial;

    static readonly List<PoolManager.Buffer> s_Pool = new List<PoolManager.Buffer>();

    /// <summary>What the pool holds from the start (the scene's PoolManager buffer list).</summary>
    public static PoolManager.Buffer[] PoolBuffers()
    {
        return s_Pool.ToArray();
    }

    public static void Pool(GameObject prefab, int amount)
    {
        s_Pool.Add(new PoolManager.Buffer { prefab = prefab, bufferAmount = amount });
    }

    public static void Build()
    {
        s_Pool.Clear();
        SpaceMaterial = Art.Material("Space Blend");

        BuildComet();
        BuildThemes();
        BuildRichPlanets();
        BuildBlackHole();
        BuildPickups();
        BuildMoon();
        BuildSpace();
        BuildAudio();
        BuildResources();
        BuildEffects();
        BuildTexts();
        BuildPerkArrow();
        BuildTutorial();
        BuildTheEnd();
        BuildTextures();
    }

    // ------------------------------------------------------------------ comet

    /// <summary>The comet: "[]Comet Wrapper" carries OuterComet (tag "Player"); its first two children (the gravity
    /// that grabs moons and pickups, and the "Collector" they are collected by) live and die with it. The comet model
    /// ("cometObject"), its shatter and the tails come from the pool and are parented under it at run time.</summary>
    static void BuildComet()
    {
        var comet = Make.Prefab("[]Comet Wrapper", "Player", GameplayLayer);
        comet.transform.position = new Vector3(0f, 5f, -6f);
        Make.Body(comet, 1f).angularDrag = 2f;
        Make.Sphere(comet, 0.35f);
        Make.Sound(comet);
        Make.Add<OuterComet>(comet);

        var gravity = Make.Obj("Comet Gravity", comet.transform);
        Make.Sphere(gravity, 2.5f, true);
        Make.Add<CometGravity>(gravity);

        Make.Sphere(Make.Obj("Collector", comet.transform), 0.6f, true);
        CometWrapper = comet;

        foreach (var style in CometStyles)
        {
            if (style == "cometAlien")
            {
                foreach (var version in new[] { "Version1", "Version2" })
                {
                    var model = CometModel(style, "cometObject." + version);
                    AlienArms(model);
                    CometShatter(style, "shatterObject." + version);
                }
            }
            else
            {
                var model = CometModel(style, "cometObject");
                if (style == "cometClassic")
                {
                    Pool(model, 1);
                    Pool(CometShatter(style, "shatterObject"), 1);
                }
                else
                {
                    CometShatter(style, "shatterObject");
                }
            }
        }

        foreach (var style in TailStyles)
        {
            var tail = Tail(style, "tailNormal");
            if (style == "tailClassic")
                Pool(tail, 1);
            foreach (var perkTail in PerkTails)
            {
                var special = Tail(style, perkTail);
                if (style == "tailClassic")
                    Pool(special, 1);
            }
        }
    }

    /// <summary>The comet model: "Inner Comet" spins with the flight, "Shell" copies its rotation.</summary>
    static GameObject CometModel(string style, string name)
    {
        var model = Make.ResourcePrefab("Prefabs/Customization/Comets/" + style + "/" + name, null, GameplayLayer);
        var inner = Make.Obj("Inner Comet", model.transform);
        Make.Model(inner);
        Make.Add<InnerComet>(inner, c => { c.rotationSpeed = 1f; c.rotateAround = true; c.lookForward = true; });
        var shell = Make.Obj("Shell", model.transform);
        Make.Model(shell);
        Make.Add<ReplicateInnerCometRotation>(shell);
        if (style == "cometSteamPunk")
            Make.Add<ParticleSystemController>(model);
        return model;
    }

    /// <summary>The alien comet's two tentacle arms (skinned, with bones under "Joints") and their animations.</summary>
    static void AlienArms(GameObject model)
    {
        var joints = Make.Obj("Joints", model.transform);
        var bones = new List<Transform>();
        foreach (var n in new[] { 31, 39, 46 })
        {
            var joint = Make.Obj("joint" + n + "Sphere1", joints.transform, new Vector3(0f, 0f, -0.2f * bones.Count));
            Make.Model(joint);
            bones.Add(joint.transform);
        }
        var body = Make.Obj("Alien Body", model.transform);
        var arm1 = Make.Obj("Arm 1", body.transform);
        var arm2 = Make.Obj("Arm 2", body.transform);
        var skin1 = Make.Add<SkinnedMeshRenderer>(arm1, s => { s.sharedMesh = Art.Mesh("Arm 1"); s.bones = bones.ToArray(); });
        var skin2 = Make.Add<SkinnedMeshRenderer>(arm2, s => { s.sharedMesh = Art.Mesh("Arm 2"); s.bones = bones.ToArray(); });
        Clips.Add(body, "Idle", "TurnLeft", "TurnRight");
        Make.Add<AlienCometController>(body, c => { c.arm1 = skin1; c.arm2 = skin2; });
        Make.Add<AlienCometJointHandler>(model);
    }

    /// <summary>The comet in pieces: groups of rigid shards that CometShatter can play backwards.</summary>
    static GameObject CometShatter(string style, string name)
    {
        var shatter = Make.ResourcePrefab("Prefabs/Customization/Comets/" + style + "/" + name, null, 0);
        for (int g = 0; g < 2; g++)
        {
            var group = Make.Obj("Shards " + g, shatter.transform);
            for (int i = 0; i < 4; i++)
            {
                var shard = Make.Obj("shard" + (g * 4 + i), group.transform, new Vector3((i - 1.5f) * 0.1f, 0f, (g - 0.5f) * 0.1f));
                shard.transform.localScale = Vector3.one * 0.15f;
                Make.Model(shard);
                Make.Box(shard, Vector3.one);
                Make.Body(shard, 0.1f);
            }
        }
        Make.Add<CometShatter>(shatter);
        return shatter;
    }

    /// <summary>A tail: a particle trail (CometTail plays it) with a second trail as first child.</summary>
    static GameObject Tail(string style, string name)
    {
        var tail = Make.ResourcePrefab("Prefabs/Customization/Tails/" + style + "/" + name, null, 0);
        Make.Particles(tail, 5f, true);
        Make.Particles(Make.Obj("Sparks", tail.transform), 5f, true);
        Make.Add<CometTail>(tail);
        return tail;
    }

    // ------------------------------------------------------------------ planets

    /// <summary>Every theme pack's planets, asteroid fields and meteors, under
    /// "Prefabs/Theme/{pack} Pack/{Theme} Theme/{Theme}.{Generic0-2,Special,Asteroid,Meteor}". The classic pack is
    /// in the pool from the start (CustomizationManager's initial theme), in the amounts LoadTheme buffers.</summary>
    static void BuildThemes()
    {
        foreach (var pack in ThemePacks)
        {
            foreach (var theme in Themes)
            {
                string folder = "Prefabs/Theme/" + pack + " Pack/" + theme + " Theme/" + theme;
                var prefabs = new[]
                {
                    AsteroidField(folder + ".Asteroid"),
                    GenericPlanet(folder + ".Generic0", 1.2f),
                    GenericPlanet(folder + ".Generic1", 1.5f),
                    GenericPlanet(folder + ".Generic2", 1.8f),
                    SpecialPlanet(folder + ".Special", pack, theme),
                    Meteor(folder + ".Meteor"),
                };
                if (pack == "themeClassic")
                {
                    int[] amounts = { 1, 1, 1, 2, 3, 10 };
                    for (int i = 0; i < prefabs.Length; i++)
                        Pool(prefabs[i], amounts[i]);
                }
            }
        }
    }

    /// <summary>Planet body: rigid sphere on the gameplay layer, pooled away off screen, with "Planet Model"
    /// (near-miss band and model), "Planet Gravity" (pull and aiming line), "Trigger Field" (plunder) and
    /// "Planet Touch Area" (what a touch grabs).</summary>
    static GameObject PlanetBody(GameObject planet, float scale, Resource.Resources resources, bool comboTrigger)
    {
        planet.transform.localScale = Vector3.one * scale;
        var body = Make.Body(planet, scale * 2f);
        body.drag = 0.5f;
        body.angularDrag = 0.5f;
        Make.Sphere(planet, 0.5f);
        Make.Add<AutoPool>(planet, a => { a.safeZoneMultiplier = 2f; a.destroyObjectIn = 1f; });

        var model = Make.Obj("Planet Model", planet.transform);
        Make.Model(model);
        Make.Sphere(model, 0.9f, true);
        Make.Add<NearMiss>(model);
        Make.Add<RotateAxis>(model, r => r.ySpeed = 10f);

        var gravity = Make.Obj("Planet Gravity", planet.transform);
        Make.Sphere(gravity, 2.5f, true);
        Make.Add<TargetLineRenderer>(gravity);
        Make.Add<PlanetGravity>(gravity);

        var field = Make.Obj("Trigger Field", planet.transform);
        Make.Sphere(field, 1.5f, true);
        Make.Add<TriggerField>(field, f => { f.resourceType = resources; f.comboTrigger = comboTrigger; });

        var touch = Make.Obj("Planet Touch Area", planet.transform);
        touch.tag = "TouchArea";
        touch.layer = TouchLayer;
        Make.Sphere(touch, 1.2f, true);
        Make.Add<TouchArea>(touch);
        return planet;
    }

    static GameObject GenericPlanet(string path, float scale)
    {
        var planet = Make.ResourcePrefab(path, "GenericPlanet", GameplayLayer);
        PlanetBody(planet, scale, Resource.Resources.Low, true);
        // The tutorial's Combo step waits for its first planet to come within this squared distance of the comet.
        Make.Add<AutoPoolByDistance>(planet, a => a.distance = 900f);
        Make.Add<GenericPlanet>(planet, p => Destructible(p, 1, 1, "Explosion.Planet", 4f, 30f, 10f));
        return planet;
    }

    static GameObject SpecialPlanet(string path, string pack, string theme)
    {
        var planet = Make.ResourcePrefab(path, "SpecialPlanet", GameplayLayer);
        PlanetBody(planet, 2.2f, Resource.Resources.None, false);
        Make.Add<SpecialPlanet>(planet, p => Destructible(p, 3, 2, "Explosion.Special", 6f, 0f, 0f));
        if (pack == "themeAlien")
            AlienFace(planet, theme);
        return planet;
    }

    /// <summary>The alien pack's special planets have faces: an eye that watches the others, a mouth, thorns, a gas pump.</summary>
    static void AlienFace(GameObject planet, string theme)
    {
        var face = Make.Obj("Alien Face", planet.transform);
        Make.Model(face);
        switch (theme)
        {
            case "Electric":
                Clips.Add(face, "Surprised");
                Make.Add<AlienEyePlanet>(face);
                break;
            case "Classic":
                Clips.Add(face, "Idle", "OpenMouth");
                Make.Add<AlienMonsterPlanet>(face);
                break;
            case "Lava":
                Clips.Add(face, "Idle", "ThornsOut", "ThornsIn");
                Make.Add<AlienSpikePlanet>(face);
                break;
            case "Toxic":
                Make.Particles(Make.Obj("Gas Pump", face.transform), 2f, false).enableEmission = false;
                Make.Add<AlienStinkyPlanet>(face);
                break;
        }
    }

    /// <summary>The valuable planets the spawner asks for by name: "Planet.Rich.Low/Medium/High" (theme-coloured
    /// by MaterialSwapper).</summary>
    static void BuildRichPlanets()
    {
        var kinds = new[] { "Low", "Medium", "High" };
        var tags = new[] { "LowValuePlanet", "MidValuePlanet", "HiValuePlanet" };
        var resources = new[] { Resource.Resources.Low, Resource.Resources.Medium, Resource.Resources.High };
        for (int i = 0; i < kinds.Length; i++)
        {
            var planet = Make.Prefab("Planet.Rich." + kinds[i], tags[i], GameplayLayer);
            PlanetBody(planet, 1.6f + 0.2f * i, resources[i], true);
            Make.Add<RichPlanet>(planet, p => Destructible(p, 2, 1, "Explosion.Planet", 5f, 20f, 5f));
            var model = planet.transform.FindChild("Planet Model").gameObject;
            Make.Add<MaterialSwapper>(model, m => m.materials = new[]
            {
                Art.Material("Rich Classic"), Art.Material("Rich Lava"), Art.Material("Rich Toxic"), Art.Material("Rich Electric")
            });
            Pool(planet, 3);
        }
    }

    static void Destructible(Destructable d, int hp, int damage, string explosion, float force, float moonChance, float secondMoonChance)
    {
        d.maximumHp = hp;
        d.damage = damage;
        d.explosionPrefab = explosion;
        d.explosionForce = force;
        d.explosionIsTag = false;
        var planet = d as Planet;
        if (planet != null)
        {
            planet.moonSpawnChance = moonChance;
            planet.secondMoonSpawnChance = secondMoonChance;
        }
    }

    /// <summary>A field of asteroids (tag "AsteroidArea"); every child is an Asteroid (tag "Asteroid").</summary>
    static GameObject AsteroidField(string path)
    {
        var field = Make.ResourcePrefab(path, "AsteroidArea", GameplayLayer);
        Make.Sphere(field, 3f, true);
        for (int i = 0; i < 6; i++)
        {
            float angle = i * 60f * Mathf.Deg2Rad;
            var rock = Make.Obj("Asteroid " + i, field.transform, new Vector3(Mathf.Cos(angle) * 1.5f, 0f, Mathf.Sin(angle) * 1.5f));
            rock.tag = "Asteroid";
            rock.layer = TouchLayer;
            rock.transform.localScale = Vector3.one * 0.5f;
            Make.Model(rock);
            Make.Sphere(rock, 0.5f);
            Make.Body(rock, 0.3f).drag = 1f;
            Make.Add<Asteroid>(rock, a =>
            {
                Destructible(a, 1, 1, "Explosion.Asteroid", 3f, 0f, 0f);
                a.initialPosition = rock.transform.localPosition;
            });
        }
        Make.Add<AsteroidField>(field);
        return field;
    }

    /// <summary>A meteor (tag "Meteor"): homes in with a ConstantForce, draws a dashed aiming line, has a near-miss
    /// "Meteor" model and a "Meteor Touch Area" a touch destroys it by.</summary>
    static GameObject Meteor(string path)
    {
        var meteor = Make.ResourcePrefab(path, "Meteor", GameplayLayer);
        meteor.transform.localScale = Vector3.one * 0.6f;
        Make.Body(meteor, 0.5f);
        Make.Sphere(meteor, 0.5f);
        Make.Add<ConstantForce>(meteor);
        Make.Add<DashedLineRenderer>(meteor);
        Make.Add<AutoPool>(meteor, a => { a.safeZoneMultiplier = 3f; a.destroyObjectIn = 1f; });

        var model = Make.Obj("Meteor", meteor.transform);
        Make.Model(model);
        Make.Sphere(model, 1.5f, true);
        Make.Add<NearMiss>(model);
        Make.Add<RotateAxis>(model, r => { r.xSpeed = 90f; r.zSpeed = 45f; });

        var touch = Make.Obj("Meteor Touch Area", meteor.transform);
        touch.tag = "TouchArea";
        touch.layer = TouchLayer;
        Make.Sphere(touch, 1.5f, true);
        Make.Add<TouchArea>(touch);

        Make.Add<Meteor>(meteor, m => Destructible(m, 1, 1, "Explosion.Meteor", 6f, 0f, 0f));
        return meteor;
    }

    /// <summary>"HyperNova": a flaring black hole (tag "FlaringBlackHole", what OuterComet dies of; the spawner finds it
    /// by name) whose flare is an atlas animation; its trigger (a capsule along its length) kills what touches it in the second phase.</summary>
    static void BuildBlackHole()
    {
        var hole = Make.Prefab("HyperNova", "FlaringBlackHole", GameplayLayer);
        hole.transform.localScale = new Vector3(1f, 1f, 12f);
        Make.Quad(hole);
        Make.Add<CapsuleCollider>(hole, c => { c.radius = 0.3f; c.height = 1f; c.direction = 2; c.isTrigger = true; });
        Make.Add<TextureAtlasReader>(hole, a =>
        {
            a.framePerSecond = 10f;
            a.loopCount = 6;
            a.animationLenght = 8;
            a.autoPlay = false;
            a.destroyInTheEnd = true;
            a.frames = AtlasFrames(8);
        });
        Make.Add<FlaringBlackHole>(hole);
        Pool(hole, 1);
    }

    static TextureAtlasReader.Frame[] AtlasFrames(int count)
    {
        var frames = new TextureAtlasReader.Frame[count];
        for (int i = 0; i < count; i++)
        {
            float u0 = (float)i / count, u1 = (float)(i + 1) / count;
            frames[i] = new TextureAtlasReader.Frame { uvs = new[] { new Vector2(u0, 0f), new Vector2(u1, 0f), new Vector2(u0, 1f), new Vector2(u1, 1f) } };
        }
        return frames;
    }

    /// <summary>The perk pickups the spawner asks for by name ("Rage", "Magneto", "ThickGlacier", "Rare"), tag
    /// "Pickup"; each links to the perk of its arrow type under "[]GalvoTix/Perk Manager/Perks[]".</summary>
    static void BuildPickups()
    {
        var kinds = new[] { DirectionArrow.States.Rage, DirectionArrow.States.Magneto, DirectionArrow.States.ThickGlacier, DirectionArrow.States.Rare };
        var texts = new[] { "Rage", "Magneto", "ThickGlacier", "Rare" };
        var colors = new[] { new Color(1f, 0.2f, 0.2f), new Color(0.3f, 0.6f, 1f), new Color(0.6f, 0.9f, 1f), new Color(1f, 0.85f, 0.2f) };
        for (int i = 0; i < kinds.Length; i++)
        {
            var kind = kinds[i];
            var pickup = Make.Prefab(kind.ToString(), "Pickup", GameplayLayer);
            pickup.transform.localScale = Vector3.one * 0.8f;
            Make.Model(pickup);
            Make.Sphere(pickup, 0.5f);
            Make.Body(pickup, 0.2f).drag = 1f;
            Make.Add<AutoPoolByDistance>(pickup);
            Make.Add<Billboard>(pickup);
            int n = i;
            Make.Add<Pickup>(pickup, p =>
            {
                p.arrowType = kind;
                // A squared distance (arrow range; x1.25 is the pool range ahead, x0.35 behind): pickups
                // spawn some 28 units ahead and up to 32 to the side, so ~50 units of arrow range.
                p.maxArrowDistance = 2500f;
                p.textTranslationKey = "";
                p.textColor = colors[n];
            });
            Pool(pickup, 1);
        }
    }

    /// <summary>"Moon" (tag "Moon"): orbits a planet on a thin line until the comet grabs it.</summary>
    static void BuildMoon()
    {
        var moon = Make.Prefab("Moon", "Moon", GameplayLayer);
        moon.transform.localScale = Vector3.one * 0.5f;
        Make.Sphere(moon, 0.5f);
        Make.Body(moon, 0.3f, true);
        Make.Add<TargetLineRenderer>(moon);
        var model = Make.Obj("Moon Model", moon.transform);
        Make.Model(model);
        Make.Add<SetColorByTheme>(model, s => s.color = new Color32[]
        {
            new Color32(220, 220, 255, 255), new Color32(255, 170, 120, 255), new Color32(170, 255, 140, 255), new Color32(150, 200, 255, 255)
        });
        Make.Add<Moon>(moon, m => Destructible(m, 1, 1, "Explosion.Moon", 3f, 0f, 0f));
        Pool(moon, 4);
    }

    /// <summary>"Space": a background floor tile (tag "Space") that lays its neighbours while the comet is over it.
    /// A tile goes back to the pool only 1280 units behind the comet (TileSpawner): tiles 300 units wide, so that the
    /// pool holds the tiles of that stretch of flight.</summary>
    static void BuildSpace()
    {
        var space = Make.Prefab("Space", "Space", 0);
        space.transform.localScale = new Vector3(100f, 1f, 100f);
        var floor = Make.Obj("Floor", space.transform, new Vector3(0f, -5f, 0f));
        floor.transform.localScale = new Vector3(3f, 1f, 3f);
        Make.Add<MeshFilter>(floor, f => f.sharedMesh = Art.Mesh("Space Floor"));
        Make.Add<MeshRenderer>(floor, r => r.sharedMaterial = SpaceMaterial);
        Make.Add<TileSpawner>(space);
        Make.Add<Space>(space);
        Pool(space, 40);
    }

    /// <summary>"Audio" (tag "Audio"): the pooled one-shot sound source of AudioManager.Play.</summary>
    static void BuildAudio()
    {
        var audio = Make.Prefab("Audio", "Audio", 0);
        Make.Sound(audio);
        Make.Add<AudioSourceObject>(audio);
        Make.Add<AudioPitchUpdater>(audio);
        Pool(audio, 12);
    }

    /// <summary>"Resource.Low/Medium/High/Ultra" (thrown to the comet and on to the gem) and "ResourceBomb"
    /// (scatters them in a ring).</summary>
    static void BuildResources()
    {
        var kinds = new[] { "Low", "Medium", "High", "Ultra" };
        var values = new[] { 1f, 2f, 5f, 20f };
        var amounts = new[] { 30, 15, 10, 5 };
        for (int i = 0; i < kinds.Length; i++)
        {
            var resource = Make.Prefab("Resource." + kinds[i], null, 0);
            resource.transform.localScale = Vector3.one * 0.3f;
            Make.Model(resource);
            float value = values[i];
            Make.Add<Resource>(resource, r =>
            {
                r.pointValue = value;
                r.spawnSound = Art.Clip("Resource Spawn");
                r.vanishSound = Art.Clip("Resource Vanish");
            });
            Pool(resource, amounts[i]);
        }

        var bomb = Make.Prefab("ResourceBomb", null, 0);
        Make.Add<ScatterResources>(bomb);
        Pool(bomb, 6);
    }

    /// <summary>The pooled one-shot effects: explosions of what breaks (a random blast sound each) and the perk
    /// effects that follow the comet. The comet's explosion also flashes an irregular atlas animation.</summary>
    static void BuildEffects()
    {
        foreach (var name in new[] { "Explosion.Planet", "Explosion.Special", "Explosion.Meteor", "Explosion.Asteroid", "Explosion.Moon", "Explosion.Comet" })
        {
            var explosion = Effect(name, 1.5f);
            Make.Add<RandomSoundEffect>(explosion, s =>
            {
                s.soundEffect = Art.Clips(name + " 1", name + " 2", name + " 3");
                s.randomizePitch = true;
            });
            if (name == "Explosion.Comet")
            {
                var flash = Make.Obj("Flash", explosion.transform);
                Make.Quad(flash);
                Make.Add<IrregularAtlasReader>(flash, a =>
                {
                    a.framePerSecond = 12f;
                    a.loopCount = 0;
                    a.animationLenght = 4;
                    a.autoPlay = true;
                    a.destroyInTheEnd = false;
                    a.frames = new IrregularAtlasReader.Frame[4];
                    for (int i = 0; i < 4; i++)
                        a.frames[i] = new IrregularAtlasReader.Frame { uvs = AtlasFrames(4)[i].uvs, scale = Vector3.one * (1f + i * 0.5f) };
                });
            }
            Pool(explosion, 3);
        }
        foreach (var name in new[] { "Effect.Pickup", "Effect.SonicWave", "Effect.Ouroburos" })
        {
            var effect = Effect(name, 2f);
            Make.Add<SnapToGameObject>(effect);
            if (name == "Effect.Pickup")
                Make.Add<SequentialSoundEffect>(effect, s => s.soundEffect = Art.Clips("Pickup 1", "Pickup 2", "Pickup 3"));
            else
                Make.Add<RandomPitchSoundEffect>(effect, s => { s.soundEffect = Art.Clip(name); s.minPitch = 0.9f; s.maxPitch = 1.1f; });
            if (name == "Effect.SonicWave")
                Make.Add<MoveForward>(effect);
            Pool(effect, 2);
        }
    }

    static GameObject Effect(string name, float duration)
    {
        var effect = Make.Prefab(name, null, 0);
        Make.Particles(effect, duration, false);
        Make.Add<ParticlePool>(effect);
        return effect;
    }

    /// <summary>The textures the code loads by path.</summary>
    static void BuildTextures()
    {
        Resources.Register("Textures/Misc/mogaMechaLogo", Art.Texture("mogaMechaLogo", 512, 450));
        for (int i = 1; i <= 4; i++)
            Resources.Register("Textures/Level Background/backgroundLevel" + i, Art.Texture("backgroundLevel" + i));
        Resources.Register("Textures/Level Background/desaturate", Art.Texture("desaturate"));
        Resources.Register("Textures/Sprite Atlases/Tutorial", Art.Texture("Tutorial", 1024, 1024));
    }

    /// <summary>ComboManager._comboList: the named combo levels (each spans one factor) between unnamed ones.</summary>
    public static ComboManager.Combo[] ComboLevels()
    {
        var levels = new List<ComboManager.Combo>();
        int[] untilLevels = { 5, 6, 15, 16, 30, 31, 50, 51, 75, 76, int.MaxValue };
        string[] texts = { "", "apogee", "", "perigree", "", "star party", "", "big bang", "", "fusionider", "" };
        Color[] colors =
        {
            Color.white, new Color(0.4f, 0.8f, 1f), Color.white, new Color(0.5f, 1f, 0.5f), Color.white, new Color(1f, 0.9f, 0.2f),
            Color.white, new Color(1f, 0.5f, 0.1f), Color.white, new Color(1f, 0.2f, 0.6f), Color.white
        };
        for (int i = 0; i < untilLevels.Length; i++)
            levels.Add(new ComboManager.Combo(texts[i]) { untilLevel = untilLevels[i], color = colors[i] });
        return levels.ToArray();
    }
}
