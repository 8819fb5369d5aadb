using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps ready-made instances of the buffered prefabs. Instances keep the prefab's name and tag,
/// wait deactivated under this object, and are handed out by name or by tag.
/// </summary>
public class PoolManager : MonoBehaviour
{
    [Serializable]
    public class Buffer
    {
        public GameObject prefab;
        public int bufferAmount;
    }

    /// <summary>
    /// Prefabs to keep in the pool (set in the scene, extended at run time by AddToBuffer).
    /// </summary>
    public Buffer[] buffers = new Buffer[0];

    /// <summary>
    /// FillBuffer yields one frame after this many instances; zero or less fills in one go.
    /// </summary>
    public int yieldEveryNItemWhenBuffering = 10;

    private class PooledObject
    {
        public GameObject gameObject;
        public string name;
        public string tag;
        public bool isFree;
    }

    private readonly List<PooledObject> _objects = new List<PooledObject>();
    private bool _isAvailable;

    /// <summary>
    /// True once a fill has completed and no fill is running.
    /// </summary>
    public bool IsAvailable
    {
        get { return _isAvailable; }
    }

    #region Filling
    public void StartFillBufferRoutine()
    {
        StartCoroutine(FillBuffer());
    }

    /// <summary>
    /// Brings every buffer up to its bufferAmount of instances.
    /// </summary>
    public IEnumerator FillBuffer()
    {
        _isAvailable = false;
        int made = 0;
        for (int i = 0; i < buffers.Length; i++)
        {
            Buffer buffer = buffers[i];
            if (buffer == null || !buffer.prefab) continue;

            while (CountInstances(buffer.prefab.name) < buffer.bufferAmount)
            {
                CreateInstance(buffer.prefab);
                made++;
                if (yieldEveryNItemWhenBuffering > 0 && made % yieldEveryNItemWhenBuffering == 0)
                {
                    yield return null;
                }
            }
        }
        _isAvailable = true;
    }

    /// <summary>
    /// Fills the given buffers at once, registering any not yet in the pool.
    /// </summary>
    public void FillBufferBlocking(Buffer[] newBuffers)
    {
        for (int i = 0; i < newBuffers.Length; i++)
        {
            Buffer buffer = newBuffers[i];
            if (buffer == null || !buffer.prefab) continue;

            if (FindBuffer(buffer.prefab.name) < 0)
            {
                AddToBuffer(new[] { buffer });
            }
            while (CountInstances(buffer.prefab.name) < buffer.bufferAmount)
            {
                CreateInstance(buffer.prefab);
            }
        }
    }

    /// <summary>
    /// Registers buffers without filling them; one with the name of a registered prefab replaces it.
    /// </summary>
    public void AddToBuffer(Buffer[] newBuffers)
    {
        List<Buffer> list = new List<Buffer>(buffers);
        for (int i = 0; i < newBuffers.Length; i++)
        {
            Buffer buffer = newBuffers[i];
            if (buffer == null || !buffer.prefab)
            {
                Debug.LogWarning("PoolManager: buffer without prefab skipped");
                continue;
            }
            int index = FindBuffer(list, buffer.prefab.name);
            if (index < 0)
            {
                list.Add(buffer);
            }
            else
            {
                list[index] = buffer;
            }
        }
        buffers = list.ToArray();
    }

    /// <summary>
    /// Drops the buffers with these prefabs' names and destroys their instances; in-use instances
    /// are only let go (left in the scene) when keepInUseObjects is set.
    /// </summary>
    public void RemoveFromBuffer(bool keepInUseObjects, Buffer[] oldBuffers)
    {
        List<string> names = new List<string>(oldBuffers.Length);
        for (int i = 0; i < oldBuffers.Length; i++)
        {
            if (oldBuffers[i] != null && oldBuffers[i].prefab)
            {
                names.Add(oldBuffers[i].prefab.name);
            }
        }
        RemoveFromBuffer(keepInUseObjects, names.ToArray());
    }

    public void RemoveFromBuffer(bool keepInUseObjects, string[] names)
    {
        List<Buffer> list = new List<Buffer>(buffers);
        list.RemoveAll(b => b == null || !b.prefab || Array.IndexOf(names, b.prefab.name) >= 0);
        buffers = list.ToArray();

        for (int i = _objects.Count - 1; i >= 0; i--)
        {
            PooledObject pooled = _objects[i];
            if (Array.IndexOf(names, pooled.name) < 0) continue;

            _objects.RemoveAt(i);
            if (pooled.gameObject && (pooled.isFree || !keepInUseObjects))
            {
                Destroy(pooled.gameObject);
            }
        }
    }
    #endregion

    #region Getting
    /// <summary>
    /// A free instance with this name, activated at the given pose under parent (world position and
    /// rotation). When none is free: null if onlyPool, else one more instance.
    /// </summary>
    public GameObject GetObjectForName(string objectName, bool onlyPool, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        PooledObject pooled = FindFree(objectName, false);
        if (pooled == null && !onlyPool)
        {
            int index = FindBuffer(objectName);
            if (index >= 0)
            {
                pooled = CreateInstance(buffers[index].prefab);
            }
        }
        return pooled == null ? null : Activate(pooled, position, rotation, parent);
    }

    /// <summary>
    /// As GetObjectForName, for an instance whose prefab has this tag.
    /// </summary>
    public GameObject GetObjectForTag(string objectTag, bool onlyPool, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        PooledObject pooled = FindFree(objectTag, true);
        if (pooled == null && !onlyPool)
        {
            for (int i = 0; i < buffers.Length; i++)
            {
                if (buffers[i] != null && buffers[i].prefab && buffers[i].prefab.tag == objectTag)
                {
                    pooled = CreateInstance(buffers[i].prefab);
                    break;
                }
            }
        }
        return pooled == null ? null : Activate(pooled, position, rotation, parent);
    }

    public bool IsAnyObjectOfTypeAvailable(string objectName)
    {
        return FindFree(objectName, false) != null;
    }
    #endregion

    #region Recycling
    /// <summary>
    /// Deactivates the object, puts it back under the pool and makes it free again. An object the
    /// pool did not make is only deactivated.
    /// </summary>
    public void Recycle(GameObject obj)
    {
        if (!obj) return;

        obj.SetActive(false);
        PooledObject pooled = Find(obj);
        if (pooled != null)
        {
            obj.transform.parent = transform;
            pooled.isFree = true;
        }
    }

    /// <summary>
    /// Makes the object free again but leaves it active where it is: hiding or moving it is up to
    /// the caller.
    /// </summary>
    public void RecycleSoft(GameObject obj)
    {
        if (!obj) return;

        PooledObject pooled = Find(obj);
        if (pooled != null)
        {
            pooled.isFree = true;
        }
    }

    /// <summary>
    /// Recycles every instance, soft-recycled ones included.
    /// </summary>
    public void RecycleAll()
    {
        PooledObject[] all = _objects.ToArray();
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i].gameObject)
            {
                Recycle(all[i].gameObject);
            }
        }
        Prune();
    }

    /// <summary>
    /// Destroys the free instances made beyond each buffer's bufferAmount.
    /// </summary>
    public void TruncateAll()
    {
        Prune();
        for (int i = 0; i < buffers.Length; i++)
        {
            if (buffers[i] == null || !buffers[i].prefab) continue;

            string objectName = buffers[i].prefab.name;
            int extra = CountInstances(objectName) - buffers[i].bufferAmount;
            for (int j = _objects.Count - 1; j >= 0 && extra > 0; j--)
            {
                if (_objects[j].isFree && _objects[j].name == objectName)
                {
                    Destroy(_objects[j].gameObject);
                    _objects.RemoveAt(j);
                    extra--;
                }
            }
        }
    }
    #endregion

    #region Internals
    private PooledObject CreateInstance(GameObject prefab)
    {
        // Made from the prefab switched off, so the instance waits unwoken: its Awake/OnEnable run
        // when it is first handed out, and no OnDisable runs on a half-made object.
        bool prefabActive = prefab.activeSelf;
        prefab.SetActive(false);
        GameObject obj = (GameObject)Instantiate(prefab);
        prefab.SetActive(prefabActive);
        obj.name = prefab.name;
        obj.transform.parent = transform;

        PooledObject pooled = new PooledObject { gameObject = obj, name = prefab.name, tag = prefab.tag, isFree = true };
        _objects.Add(pooled);
        return pooled;
    }

    private GameObject Activate(PooledObject pooled, Vector3 position, Quaternion rotation, Transform parent)
    {
        pooled.isFree = false;
        Transform t = pooled.gameObject.transform;
        t.parent = parent;
        t.position = position;
        t.rotation = rotation;
        pooled.gameObject.SetActive(true);
        return pooled.gameObject;
    }

    private PooledObject FindFree(string key, bool byTag)
    {
        for (int i = 0; i < _objects.Count; i++)
        {
            PooledObject pooled = _objects[i];
            if (pooled.isFree && (byTag ? pooled.tag : pooled.name) == key)
            {
                if (pooled.gameObject) return pooled;
            }
        }
        return null;
    }

    private PooledObject Find(GameObject obj)
    {
        for (int i = 0; i < _objects.Count; i++)
        {
            if (ReferenceEquals(_objects[i].gameObject, obj)) return _objects[i];
        }
        return null;
    }

    private int CountInstances(string objectName)
    {
        int count = 0;
        for (int i = 0; i < _objects.Count; i++)
        {
            if (_objects[i].name == objectName && _objects[i].gameObject) count++;
        }
        return count;
    }

    private int FindBuffer(string objectName)
    {
        return FindBuffer(buffers, objectName);
    }

    private static int FindBuffer(IList<Buffer> list, string objectName)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null && list[i].prefab && list[i].prefab.name == objectName) return i;
        }
        return -1;
    }

    /// <summary>
    /// Forgets instances destroyed from outside the pool.
    /// </summary>
    private void Prune()
    {
        _objects.RemoveAll(p => !p.gameObject);
    }
    #endregion
}
