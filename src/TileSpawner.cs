/*
 * Each floor tile watches a target, normally the outer comet. While the target is inside the
 * tile's square, every 0.25 s it takes a "Space" tile from the pool for each of its eight
 * neighbouring points that the map reports as free. When the target leaves, the time is recorded.
 * After 10 s the tile recycles itself if the target is over 1280 units away on the ground plane;
 * otherwise the wait restarts. OnEnable computes the world points, picks the target and registers
 * the position with the map, and OnDisable unregisters it.
 */
using UnityEngine;
/// <summary>
/// This script spawns new square space tile floors in Clean State
/// </summary>
public class TileSpawner : MonoBehaviour
{
    public Transform targetObject;
    private Vector3[] _freePositions;
    private Vector3 _outerCometPos;
    private Transform _transform;
    private bool _isSpawning;
    /// <summary>
    /// This variable is used to check when outer comet goes away, if it goes away long enough, we destry this new floor as well.
    /// 0 means its spawning and not ready to destroy.
    /// </summary>
    private float _spawnStopTime;
    private float _lastUpdateTime;
    private float _sideLenght;
    /// <summary>
    /// These are local offsets of a 3×3 grid around the tile with the centre left out, which gives
    /// 8 points.
    /// </summary>
    private Vector3[] _spawnPointsLocal = new Vector3[8];
    private Vector3[] _spawnPointsWorld = new Vector3[8];

    void Awake()
    {
        useGUILayout = false;
        _transform = transform;
        int index = 0;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                if (i != 1 || j != 1)
                {
                    // For example, i = 0 and j = 2 give (-3, 0, 3); offsets are -3, 0 or 3 on x
                    // and z before TransformPoint scales them.
                    _spawnPointsLocal[index++] = new Vector3(-3 + i * 3, 0, -3 + j * 3);
                }
            }
        }
        // Half-width of the detection square. For example, a scale x of 20 gives 30, so the target
        // counts as inside within ±30 on x and z.
        _sideLenght = _transform.localScale.x * 1.5f;
    }

    /// <summary>
    /// Manually force spawn new space tiles if outer comet is nearby
    /// </summary>
    public void ForceSpawn()
    {
        CheckAndSpawn();
    }

    private void CheckAndSpawn()
    {
        for (int i = 0; i < _spawnPointsWorld.Length; i++)
        {
            if (GalvoTix.Map.IsPositionAvailable(_spawnPointsWorld[i]))
            {
                GalvoTix.Pool.GetObjectForTag("Space", true, _spawnPointsWorld[i], _transform.rotation, null);
            }
        }
    }

    void Update()
    {
        if (!targetObject)
        {
            return;
        }

        if (_isSpawning)
        {
            // Spawning is checked at most once every 0.25 s of real time.
            if (Time.realtimeSinceStartup - _lastUpdateTime > 0.25F)
            {
                _lastUpdateTime = Time.realtimeSinceStartup;
                CheckAndSpawn();
            }
        }
        else if (_spawnStopTime > 0)
        {
            if (Time.realtimeSinceStartup - _spawnStopTime > 10f)
            {
                // Compares the squared distance on x and z with 1280 squared, which avoids a
                // square root; height is ignored.
                if (Vector2.SqrMagnitude(new Vector2(_transform.position.x - targetObject.position.x, _transform.position.z - targetObject.position.z)) > 1280f * 1280f)
                {
                    GalvoTix.Pool.Recycle(gameObject);
                }
                else
                {
                    // The target is still near, so the 10 s wait starts again.
                    _spawnStopTime = Time.realtimeSinceStartup;
                }
            }
        }
        _outerCometPos = targetObject.position;
        // The inequalities are strict, so a target exactly on the edge counts as outside.
        if ((_outerCometPos.x > (-_sideLenght + _transform.position.x) && _outerCometPos.x < (_sideLenght + _transform.position.x)) && (_outerCometPos.z > (-_sideLenght + _transform.position.z) && _outerCometPos.z < (_sideLenght + _transform.position.z)))
        {
            _isSpawning = true;
            _spawnStopTime = 0;
        }
        else
        {
            // The stop time is set only when spawning turns off, so it marks the moment the target
            // left.
            if (_isSpawning)
            {
                _spawnStopTime = Time.realtimeSinceStartup;
            }
            _isSpawning = false;
        }
    }
    void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            if (targetObject)
            {
                if (_isSpawning)
                {
                    Gizmos.color = Color.green;
                }
                else if (_spawnStopTime > 0)
                {
                    if (Time.realtimeSinceStartup - _spawnStopTime < 10f && Time.realtimeSinceStartup - _spawnStopTime > 0)
                    {
                        // The gizmo shifts from green to red as the 10 s wait runs out.
                        Gizmos.color = MathS.ColorLerp(Color.green, Color.red, (Time.realtimeSinceStartup - _spawnStopTime) / (10f / Time.timeScale));
                    }
                }
                Gizmos.DrawCube(_transform.position, Vector3.one * 30);
                Gizmos.DrawLine(targetObject.position, _transform.position);
            }
        }
    }
    void OnEnable()
    {
        // World points are fixed at enable time from the current transform.
        for (int i = 0; i < _spawnPointsLocal.Length; i++)
        {
            _spawnPointsWorld[i] = _transform.TransformPoint(_spawnPointsLocal[i]);
        }
        _isSpawning = false;
        // Starting the wait here lets a tile that the target never reaches still be recycled after
        // 10 s.
        _spawnStopTime = Time.realtimeSinceStartup;
        // Falls back to OuterComet.transformInstance when the map has no target.
        if (!GalvoTix.Map.TargetObject)
        {
            targetObject = OuterComet.transformInstance;
        }
        else
        {
            targetObject = GalvoTix.Map.TargetObject;
        }
        GalvoTix.Map.Register(_transform.position);
    }

    void OnDisable()
    {
        // This is the same position that was registered, provided the tile has not moved while
        // enabled.
        GalvoTix.Map.UnRegister(_transform.position);
    }
}
