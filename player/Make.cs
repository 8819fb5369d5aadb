// Stands in for the Unity editor's scene and prefab data: small helpers to build objects in code, with blank placeholder art.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

static class Make
{
    /// <summary>A new object parented under `parent` (local pose zero) before any component is added, so
    /// nothing wakes while the parent is an inactive scene root or an asset.</summary>
    public static GameObject Obj(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        if (!active)
            go.SetActive(false);
        return go;
    }

    public static GameObject Obj(string name, Transform parent, Vector3 localPosition, bool active = true)
    {
        var go = Obj(name, parent, active);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>A prefab root: an asset (no messages, invisible to Find) that Instantiate clones.</summary>
    public static GameObject Prefab(string name, string tag = null, int layer = 0)
    {
        var go = new GameObject(name);
        go.IsAsset = true;
        if (tag != null)
            go.tag = tag;
        go.layer = layer;
        return go;
    }

    /// <summary>A prefab that the game loads with Resources.Load(path).</summary>
    public static GameObject ResourcePrefab(string path, string tag = null, int layer = 0)
    {
        var go = Prefab(path.Substring(path.LastIndexOf('/') + 1), tag, layer);
        Resources.Register(path, go);
        return go;
    }

    public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
    {
        var c = go.AddComponent<T>();
        if (init != null)
            init(c);
        return c;
    }

    /// <summary>Adds a behaviour that starts disabled (the game enables it when its time comes).</summary>
    public static T Disabled<T>(GameObject go, Action<T> init = null) where T : Behaviour
    {
        var c = Add(go, init);
        c.enabled = false;
        return c;
    }

    public static SphereCollider Sphere(GameObject go, float radius, bool trigger = false)
    {
        return Add<SphereCollider>(go, c => { c.radius = radius; c.isTrigger = trigger; });
    }

    public static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
    {
        return Add<BoxCollider>(go, c => { c.size = size; c.isTrigger = trigger; });
    }

    public static Rigidbody Body(GameObject go, float mass = 1f, bool kinematic = false)
    {
        return Add<Rigidbody>(go, r => { r.mass = mass; r.useGravity = false; r.isKinematic = kinematic; });
    }

    /// <summary>A blank mesh with a blank material.</summary>
    public static MeshRenderer Model(GameObject go)
    {
        Add<MeshFilter>(go, f => f.sharedMesh = Art.Mesh(go.name));
        return Add<MeshRenderer>(go, r => r.sharedMaterial = Art.Material(go.name));
    }

    /// <summary>A quad mesh (four corners with UVs), for the atlas-animated objects.</summary>
    public static MeshRenderer Quad(GameObject go)
    {
        var mesh = Art.Mesh(go.name);
        mesh.vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f) };
        mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
        mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        Add<MeshFilter>(go, f => f.sharedMesh = mesh);
        return Add<MeshRenderer>(go, r => r.sharedMaterial = Art.Material(go.name));
    }

    public static ParticleSystem Particles(GameObject go, float duration = 1f, bool loop = false)
    {
        return Add<ParticleSystem>(go, p => { p.duration = duration; p.loop = loop; });
    }

    public static AudioSource Sound(GameObject go, AudioClip clip = null, bool playOnAwake = false)
    {
        return Add<AudioSource>(go, s => { s.clip = clip; s.playOnAwake = playOnAwake; });
    }
}

/// <summary>Blank placeholders for the art the game references (textures, meshes, materials, sounds).</summary>
static class Art
{
    public static Texture2D Texture(string name, int width = 4, int height = 4)
    {
        return new Texture2D(width, height) { name = name };
    }

    public static Material Material(string name)
    {
        return new Material(Shader.Find("Diffuse")) { name = name };
    }

    public static Mesh Mesh(string name)
    {
        return new Mesh { name = name };
    }

    public static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    public static AudioClip[] Clips(params string[] names)
    {
        return Array.ConvertAll(names, Clip);
    }
}

/// <summary>Animation components with named placeholder clips.</summary>
static class Clips
{
    public static Animation Add(GameObject go, params string[] names)
    {
        var animation = go.AddComponent<Animation>();
        foreach (var name in names)
            animation.AddClip(new AnimationClip { name = name, length = 1f }, name);
        return animation;
    }
}
