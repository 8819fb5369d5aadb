/*
 * Moves a moon either in orbit around its target or, once grabbed, pulled toward the comet until
 * an object named Collector collects it for score. The orbit keeps an offset from the target and
 * turns it about the vertical axis each frame while a target line is drawn; grabbing swaps to a
 * trigger collider and a pull. Collisions push and damage other bodies.
 */
using UnityEngine;
using JetBrains.Annotations;


[UsedImplicitly]
public class Moon : Destructable
{
    Transform _target;
    Collider _collider;
    Vector3 _rotVector;
    TargetLineRenderer _line;
    float _rotationSpeed = 60f;
    
    bool _isGrabbed;
    float _followT;
    int _score;

    /// <summary>
    /// Setting a target records the current offset from it, which Rotate then turns; the setter
    /// needs a non-null value.
    /// </summary>
    public Transform Target { get { return _target; } set { _target = value; _rotVector = _transform.position - _target.position; } }

    protected override void OnAwake()
    {
        _collider = collider;
        _line = GetComponent<TargetLineRenderer>();
        _line.SetWidth(0.025f, 0.025f);
        _line.SetColors(new Color32(255, 255, 255, 150), new Color32(255, 255, 255, 150));
    }

	void OnEnable()
	{
        // Speed is drawn between 30 and 60 degrees per second in either direction: the first
        // branch gives -60 to -30, the second 30 to 60.
        if(Random.value * 100 > 50)
        {
            _rotationSpeed = Random.value * 30 - 60;
        }
        else
        {
            _rotationSpeed = Random.value * -30 + 60;
        }
		_line.enabled = true;
        _score = GalvoTix.Game.moonInitialScore + (GalvoTix.Game.moonBonusPerAchievement * GalvoTix.Objectives.completedAchievements);
        
        // HP is reset only when the moon is enabled during play.
        if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
		    	ResetHP();
		
		_collider.isTrigger = false;
		_isGrabbed = false;
		_followT = 0f;
	}

    void OnDisable()
    {
        // Clearing the target keeps a pooled moon still, since LateUpdate needs one, until a new
        // Target is set.
        _target = null;
    }

    void LateUpdate()
    {
        //if playing
        if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            if (_target)
            {
                if (_isGrabbed)
                    Follow();
                else
                    Rotate();
            }
        }
    }

    public void Grab()
    {
        _line.enabled = false;
        _collider.isTrigger = true;
        _isGrabbed = true;
        _target = OuterComet.transformInstance;
    }


    void Rotate()
    {
        _line.SetPosition(_transform.position, _target.position);
		// The offset and the moon's own rotation turn by the same angle, so at 60 degrees per
		// second a 0.02 s frame turns both by 1.2 degrees.
		Quaternion rot = Quaternion.AngleAxis(_rotationSpeed * Time.deltaTime, Vector3.up);
        _rotVector = rot * _rotVector;
        _transform.position = _target.position + _rotVector;
        _transform.rotation = rot * _transform.rotation;
    }

    void Follow()
    {
        // The lerp factor grows by each frame's time, so the pull toward the comet strengthens the
        // longer the moon is held.
        _followT += Time.deltaTime;
        _transform.position = MathS.Vector3Lerp(_transform.position, _target.position, _followT);
    }

    void OnTriggerEnter(Collider c)
    {
        if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && GalvoTix.instance.CurrentState != GalvoTix.States.Paused)
        {
            switch (c.gameObject.name)
            {
                // Collecting adds the score, counts the moon, activates the resource satellite
                // perk and destroys it.
                case "Collector":
                GalvoTix.Score.AddScore(_score);
				GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, _score.ToString(), "FadeOut");
                GalvoTix.Objectives.MoonsCollected += 1;
                GalvoTix.Perk.ResourceSatelite.ActivatePerk();
                    Destruct();
                break;
            }
        }
    }

    void OnCollisionEnter(Collision c)
    {
        if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && GalvoTix.instance.CurrentState != GalvoTix.States.Paused)
        {
            switch (c.gameObject.tag)
            {
                case "Meteor":
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                case "SpecialPlanet":
                case "Asteroid":
                case "Moon":
                    if (_collider.IsVisibleFrom(Camera.main))
                        c.transform.rigidbody.AddForceAtPosition((c.transform.position - _transform.position) * explosionForce, c.contacts[0].point);
                    c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
                    break;
            }
        }
    }

    public override void Destruct()
    {
        // A grabbed moon is recycled without the base destruction; others use base.Destruct.
        if (_isGrabbed)
            GalvoTix.Pool.Recycle(gameObject);
        else
            base.Destruct();
    }
}
