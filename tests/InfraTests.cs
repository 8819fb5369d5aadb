/*
 * Drives the game's infrastructure inside the running scene, the way the game uses it. The tests
 * cover a planet's gravity trigger and aiming line, and batched row insertion, eased scrolling and
 * relayout in BatchInsertUIScrollList. They also cover filling, handing out, recycling and
 * truncating the PoolManager. Smaller tests check the vector rotate extensions,
 * AlienCometJointHandler's joint reset, that SpawnEffect skips an effect over a matching one, and
 * that a recycled planet field leaves GalvoTix's state event. Each test builds its own objects or
 * takes them from the pool, then steps frames.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// Issues 3, 4 and 6: the physics path, the batch-insert scroll list and the object pool, each driven
/// the way the game drives it, inside the player's scene.
/// </summary>
public class InfraTests
{
    // ------------------------------------------------------------------ Issue 3: physics

    [Fact]
    public void PlanetGravityPullsAnAsteroidAndTheCometLineGoesOffWhenTheCometLeavesTheField()
    {
        using (var game = GameSession.AtMenu())
        {
            // Only 10 frames of play, so the comet is still near its start when the planet is
            // placed beside it.
            game.StartRun(10);
            Transform comet = OuterComet.transformInstance;
            Transform container = GameObject.Find("[]SpawnedObjects").transform;
            // A planet taken from the pool as SpawnManager does, with the comet inside its gravity field
            // (radius 2.5 x scale 1.2) but clear of its body.
            GameObject planet = GalvoTix.Pool.GetObjectForName("Classic.Generic0", false, comet.position + new Vector3(2.2f, 0f, 0f), Quaternion.identity, container);
            var line = planet.transform.FindChild("Planet Gravity").GetComponent<TargetLineRenderer>();

            // The rock is tagged Asteroid and has engine gravity off, so any pull on it comes from
            // the planet's field.
            var rock = new GameObject("Rock");
            rock.tag = "Asteroid";
            rock.AddComponent<SphereCollider>().radius = 0.2f;
            rock.AddComponent<Rigidbody>().useGravity = false;
            // 2.5 units from the planet's centre is inside the field radius of 2.5 × 1.2 = 3.0.
            Vector3 rockStart = planet.transform.position + new Vector3(0f, 0f, 2.5f);
            rock.transform.position = rockStart;

            // Two frames let the comet's trigger enter register.
            game.Frames(2);
            Assert.True(line.enabled, "the comet inside the field gets the aiming line");

            game.Frames(15);
            Vector3 towardPlanet = (planet.transform.position - rockStart).normalized;
            // After 15 frames, the velocity component toward the planet must exceed 0.1, and the
            // rock must be nearer than where it started.
            Assert.True(Vector3.Dot(rock.rigidbody.velocity, towardPlanet) > 0.1f, "velocity " + rock.rigidbody.velocity);
            Assert.True((planet.transform.position - rock.transform.position).magnitude < (planet.transform.position - rockStart).magnitude);

            // The planet jumps away: the comet leaves the trigger and OnTriggerExit switches the line off.
            planet.transform.position += new Vector3(0f, 0f, 40f);
            game.Frames(2);
            // The 40-unit jump puts the comet well outside the 3.0-unit field, so the exit is seen
            // within 2 frames.
            Assert.False(line.enabled);
        }
    }

    // ------------------------------------------------------------------ Issue 4: BatchInsertUIScrollList

    [Fact]
    public void BatchInsertListLaysOutOnceAtEndBatchEasesToTheEndAndRelaysAnExpandedRow()
    {
        // A plain session is used because the test taps Objectives straight after the splash
        // frames.
        using (var game = new GameSession())
        {
            game.Run("frames 600", "tap Objectives Button", "frames 60");
            var panel = Object.FindObjectOfType(typeof(ObjectivesPanel)) as ObjectivesPanel;
            var list = panel.transform.FindChild("Group/UIList").GetComponent<BatchInsertUIScrollList>();
            // The rows the panel built are cleared so only the test's ten rows remain.
            list.ClearList(true);

            // As ObjectivesPanel.PopulateList: rows added in a batch are found under "Mover" at once, laid out at EndBatch.
            list.BeginBatch();
            for (int i = 0; i < 10; i++)
            {
                var row = (GameObject)Object.Instantiate(panel.itemPrefab);
                row.name = "row" + i;
                list.AddItem(row);
            }
            // While batched, each row is parented under Mover at once, but every row keeps
            // localPosition zero until EndBatch lays them out.
            Assert.NotNull(list.transform.FindChild("Mover/row9"));
            Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(Vector3.zero, list.GetItem(i).transform.localPosition));
            list.EndBatch();

            var items = Enumerable.Range(0, 10).Select(i => list.GetItem(i)).ToList();
            float height = items[0].TopLeftEdge.y - items[0].BottomRightEdge.y;
            Assert.True(height > 0f);
            // The step between rows is at least one row's height, so rows do not overlap. It is
            // the same for every pair to 3 decimals.
            float step = items[0].transform.localPosition.y - items[1].transform.localPosition.y;
            Assert.True(step >= height);
            for (int i = 1; i < 10; i++)
                Assert.Equal(step, items[i - 1].transform.localPosition.y - items[i].transform.localPosition.y, 3);
            // Index follows insertion order, 0 to 9.
            Assert.Equal(Enumerable.Range(0, 10), items.Select(it => it.Index));

            // Ten rows overhang the 7-unit view: an eased scroll to the end, then the end callback.
            int ends = 0;
            list.AddScrollToItemEnd(() => ends++);
            // After 6 frames, the ExponentialOut easing must be past 0.5 but short of 1, with the
            // callback not yet fired. After 30 more frames it sits at exactly 1 and has fired
            // once.
            list.ScrollListTo(1f, 1f, EZAnimation.EASING_TYPE.ExponentialOut);
            game.Frames(6);
            float early = list.ScrollPosition;
            Assert.True(early > 0.5f && early < 1f, "exponential-out is past half way after a fifth of the time: " + early);
            Assert.Equal(0, ends);
            game.Frames(30);
            Assert.Equal(1f, list.ScrollPosition);
            Assert.Equal(1, ends);
            // At the end of the scroll, row 0 is hidden by the clipping and row 9 is shown.
            Assert.True(((UIListItemContainer)items[0]).IsHidden && !((UIListItemContainer)items[9]).IsHidden, "scrolled to the end, the first row is clipped and the last shown");

            // A row grows (its description opened) and RepositionItemsLight moves the rows below it down by the growth.
            float below = items[3].transform.localPosition.y;
            // A text placed 1 unit below row 2's bottom edge enlarges that row's bounds.
            var extra = new GameObject("Extra").AddComponent<SpriteText>();
            extra.transform.parent = items[2].transform;
            extra.transform.localPosition = new Vector3(0f, items[2].BottomRightEdge.y - 1f, 0f);
            extra.Text = "opened";
            list.RepositionItemsLight(items[2], true, false);
            // grown is the new height minus the old. If grown is 1.2 and row 3 was at -3.0, it
            // must end at -4.2.
            float grown = (items[2].TopLeftEdge.y - items[2].BottomRightEdge.y) - height;
            Assert.True(grown > 0.5f);
            Assert.Equal(below - grown, items[3].transform.localPosition.y, 3);
        }
    }

    // ------------------------------------------------------------------ Issue 6: the pool

    [Fact]
    public void PoolFillsHandsOutByNameAndTagRecyclesAndGrowsOnlyWhenAsked()
    {
        using (var game = new GameSession())
        {
            // The startup frames run first so the test's own pool is built in a settled scene.
            game.Frames(600);
            var rockPrefab = new GameObject("Rock");
            var moonPrefab = new GameObject("Orb");
            moonPrefab.tag = "Moon";
            // The prefabs are switched off, so every buffered copy starts inactive.
            rockPrefab.SetActive(false);
            moonPrefab.SetActive(false);

            var pool = new GameObject("Test Pool").AddComponent<PoolManager>();
            pool.yieldEveryNItemWhenBuffering = 2;
            pool.buffers = new[] { new PoolManager.Buffer { prefab = rockPrefab, bufferAmount = 3 }, new PoolManager.Buffer { prefab = moonPrefab, bufferAmount = 1 } };
            pool.StartFillBufferRoutine();
            // The fill is not finished straight after StartFillBufferRoutine; it completes within
            // 3 frames for these 3 + 1 copies.
            Assert.False(pool.IsAvailable);
            game.Frames(3);
            Assert.True(pool.IsAvailable);
            var waiting = Enumerable.Range(0, pool.transform.childCount).Select(i => pool.transform.GetChild(i).gameObject).ToList();
            // Copies keep the prefab's name, which is why name lookups work.
            Assert.Equal(new[] { "Orb", "Rock", "Rock", "Rock" }, waiting.Select(g => g.name).OrderBy(n => n));
            Assert.All(waiting, g => Assert.False(g.activeSelf));

            // By name, at the pose and under the parent asked for, keeping the prefab's name.
            var parent = new GameObject("Parent").transform;
            var rock = pool.GetObjectForName("Rock", true, new Vector3(1f, 2f, 3f), Quaternion.identity, parent);
            Assert.True(rock.activeSelf);
            Assert.Equal("Rock", rock.name);
            Assert.Same(parent, rock.transform.parent);
            Assert.Equal(new Vector3(1f, 2f, 3f), rock.transform.position);

            // By tag; the only moon is out, so onlyPool gives nothing and otherwise the pool grows by one.
            var orb = pool.GetObjectForTag("Moon", true, Vector3.zero, Quaternion.identity);
            Assert.Equal("Orb", orb.name);
            // Although the moon was taken by tag, availability is asked by its name, "Orb".
            Assert.False(pool.IsAnyObjectOfTypeAvailable("Orb"));
            Assert.Null(pool.GetObjectForTag("Moon", true, Vector3.zero, Quaternion.identity));
            // With false instead of true, the pool makes a new Orb instead of returning null.
            var second = pool.GetObjectForTag("Moon", false, Vector3.zero, Quaternion.identity);
            Assert.NotNull(second);
            Assert.NotSame(orb, second);

            // Recycled: switched off, back under the pool, handed out again.
            pool.Recycle(orb);
            Assert.False(orb.activeSelf);
            Assert.Same(pool.transform, orb.transform.parent);
            Assert.True(pool.IsAnyObjectOfTypeAvailable("Orb"));
            // The second moon is still out, so the recycled orb is the only Orb available and
            // comes back.
            Assert.Same(orb, pool.GetObjectForName("Orb", true, Vector3.zero, Quaternion.identity));

            // Everything back, and the extra moon made beyond the buffer is let go.
            pool.RecycleAll();
            // One frame is run before counting. The count is back to 4, the 3 + 1 buffer amounts,
            // so the moon made beyond the buffer is gone.
            pool.TruncateAll();
            game.Frames(1);
            Assert.False(rock.activeSelf);
            Assert.Equal(4, pool.transform.childCount);
        }
    }

    // ------------------------------------------------------------------ the game's own helpers

    [Fact]
    public void VectorRotateExtensionsTurnTheCallersVector()
    {
        var v = new Vector3(1f, 0f, 0f);
        // Angles are in radians. (1,0,0) turned π/2 about z gives (0,1,0), then about x gives
        // (0,0,1), then about y gives (1,0,0) again. The 1e-4 tolerance absorbs float error in sin
        // and cos.
        v.RotateZ(Mathf.PI / 2f);
        Assert.True(Vector3.Distance(new Vector3(0f, 1f, 0f), v) < 1e-4f, v.ToString());
        v.RotateX(Mathf.PI / 2f);
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, 1f), v) < 1e-4f, v.ToString());
        v.RotateY(Mathf.PI / 2f);
        Assert.True(Vector3.Distance(new Vector3(1f, 0f, 0f), v) < 1e-4f, v.ToString());
    }

    [Fact]
    public void AlienJointHandlerPutsEveryJointBackWhenEnabledAgain()
    {
        using (var game = GameSession.AtMenu())
        {
            // The model has a Joints child holding three joints at z 0, -0.2 and -0.4: the first
            // poses the handler must restore.
            var model = new GameObject("Alien Comet");
            var joints = new GameObject("Joints").transform;
            joints.parent = model.transform;
            for (int i = 0; i < 3; i++)
            {
                var joint = new GameObject("joint" + i).transform;
                joint.parent = joints;
                joint.localPosition = new Vector3(0f, 0f, -0.2f * i);
            }
            model.AddComponent<AlienCometJointHandler>();
            game.Frames(10);
            // After 10 frames the handler has moved the Joints transform under the comet's
            // transform.
            Assert.Same(OuterComet.transformInstance, joints.parent);
            // The joints move during play; enabled again, each one is back at its first pose.
            for (int i = 0; i < 3; i++)
                joints.GetChild(i).localPosition += Vector3.one;
            // This disable and enable cycle is what triggers the restore checked below.
            model.SetActive(false);
            model.SetActive(true);
            for (int i = 0; i < 3; i++)
                Assert.True(Vector3.Distance(new Vector3(0f, 0f, -0.2f * i), joints.GetChild(i).localPosition) < 1e-4f, "joint" + i);
        }
    }

    [Fact]
    public void AnEffectIsNotSpawnedOverTheSameEffectOnTheEffectLayer()
    {
        using (var game = GameSession.AtMenu())
        {
            // A matching effect named "Explosion.Planet" sits on layer 10 with a collider. A spawn
            // 2 units below it must not add an active ParticlePool, while one on the far side must
            // add exactly one.
            var blast = new GameObject("Explosion.Planet");
            blast.layer = 10;
            blast.AddComponent<SphereCollider>().radius = 0.5f;
            blast.transform.position = new Vector3(40f, 7f, 40f);
            Func<int> shown = () => Object.FindObjectsOfType(typeof(ParticlePool)).Count(p => ((Component)p).gameObject.activeInHierarchy);
            int before = shown();
            GalvoTix.Effect.SpawnEffect(new Vector3(40f, 5f, 40f), "Explosion.Planet");
            Assert.Equal(before, shown());
            GalvoTix.Effect.SpawnEffect(new Vector3(-40f, 5f, -40f), "Explosion.Planet");
            Assert.Equal(before + 1, shown());
        }
    }

    [Fact]
    public void ARecycledPlanetFieldLeavesTheStateEvent()
    {
        using (var game = GameSession.AtMenu())
        {
            // OnStateChanged is a non-public instance field on GalvoTix, read by reflection. Only
            // delegates whose target is a TriggerField are counted.
            var stateChanged = typeof(GalvoTix).GetField("OnStateChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<int> fields = () => ((Action)stateChanged.GetValue(GalvoTix.instance)).GetInvocationList().Count(d => d.Target is TriggerField);
            int before = fields();
            // Three take-and-recycle cycles must leave the count where it was, so each field taken
            // from the pool and recycled is no longer subscribed.
            for (int i = 0; i < 3; i++)
                GalvoTix.Pool.Recycle(GalvoTix.Pool.GetObjectForName("Planet.Rich.Low", false, new Vector3(0f, 5f, 60f), Quaternion.identity, null));
            Assert.Equal(before, fields());
        }
    }
}
