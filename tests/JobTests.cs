using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

/// <summary>One test a job, through the scripts as the engine joins them.</summary>
public class JobTests : Scene
{
    /// <summary>
    /// Obstacle points at different distances from the origin, so a wrong rotation or offset moves
    /// each one to a different place.
    /// </summary>
    static readonly Vector3[] ThreePoints = { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 2) };

    /// <summary>
    /// Compares by the length of the difference vector, so one tolerance covers all three axes
    /// together.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f) =>
        Assert.True(math.length((float3)expected - (float3)actual) < tolerance, $"expected {expected}, got {actual}");

    [Fact]
    public void StaticObstacleParticlesLoadAtStartAndComeFirst()
    {
        Waterfall(ThreePoints, new Vector3(0, 1, 0), ("_gravity", 0f));
        // The obstacle is turned before the first frame, so the expected positions show that the
        // points are read from the transform as it stands then. Turning 90° about world up sends
        // (1,0,0) to (0,0,-1), and adding (0,1,0) gives (0,1,-1).
        obstacle.Rotate(Vector3.up, 90, Space.World);
        Input.Press(KeyCode.Mouse0);
        Engine.Frame();

        var drawn = Drawn();
        // Three obstacle points plus one default 2×2×2 block.
        Assert.Equal(3u + 8u, Args()[1]);
        Near(new Vector3(0, 1, -1), drawn[0].position);
        Near(new Vector3(0, 2, 0), drawn[1].position);
        Near(new Vector3(2, 1, 0), drawn[2].position);
    }

    [Fact]
    public void HoldingTheButtonSpawnsCentredBlocksUntilCapacity()
    {
        Waterfall(ThreePoints, new Vector3(0, 0.5f, 0), ("_spawnInAxis", new int3(2, 3, 1)), ("_initialSpeed", 1.5f),
            ("_spawnCooldown", 0.1f), ("_maxFluidParticles", 10), ("_gravity", 0f));
        // Forward is now +x and local x is world -z.
        spawnPoint.Rotate(Vector3.up, 90, Space.World);
        // The button is held and never released, so the spawner fires again each time its cooldown
        // runs out.
        Input.Press(KeyCode.Mouse0);
        Engine.Frame();

        var block = Fluid();
        // Pairs of world z and a vertical offset from the spawn point. Rows run 0.2 apart, and
        // local x runs from -0.1 to 0.1, which shows up as world z running from 0.1 to -0.1.
        var expected = new[] { (0.1f, -0.2f), (0.1f, 0), (0.1f, 0.2f), (-0.1f, -0.2f), (-0.1f, 0), (-0.1f, 0.2f) };
        Assert.Equal(expected.Length, block.Length);
        for (int i = 0; i < block.Length; i++)
        {
            Near(new Vector3(0, 2 + expected[i].Item2, expected[i].Item1), block[i].position);
            // Every particle in the block moves at the initial speed 1.5 along the turned forward
            // axis, world +x.
            Near(new Vector3(1.5f, 0, 0), block[i].velocity);
        }
        // Four frames, 0.08 s in all, still sit inside the 0.1 s cooldown, so no second block has
        // come yet.
        Frames(3);
        Assert.Equal(6, Fluid().Length);
        Frames(5);
        // By nine frames the second block of six has spawned, and the capacity of 10 cuts it to
        // four.
        Assert.Equal(10, Fluid().Length);
        Frames(10);
        // Ten more frames never go past the capacity.
        Assert.Equal(3u + 10u, Args()[1]);
    }

    [Fact]
    public void FluidIsPushedApartFallsOntoTheObstacleStaysInTheBoxAndPauses()
    {
        // A block 0.15 apart is far above rest density; the obstacle is a plate 0.1 apart over the floor.
        var waterfall = Waterfall(Plate(19), new Vector3(0, 1, 0), ("_spawnInAxis", new int3(3, 3, 3)), ("_spawnSpacingMult", 1.5f));
        // Plate(19) gives 361 points 0.1 apart, spanning ±0.9 at height 1. The 27 fluid particles
        // start 0.15 apart at height 2.
        Tap(KeyCode.Mouse0);
        Frames(2);
        // Within two frames the pressure spreads the block wider than 0.5 in x.
        Assert.True(Fluid().Max(p => p.position.x) - Fluid().Min(p => p.position.x) > 0.5f);

        Frames(100);
        var fluid = Fluid();
        // The mean height falls from the spawn height of 2 towards the plate.
        Assert.True(fluid.Average(p => p.position.y) < 1.5f);
        foreach (var p in fluid)
        {
            // The box walls at ±1 less the radius of 0.1 give ±0.9. The top is 3 − 0.1 = 2.9, and
            // the plate at height 1 keeps particles from going lower.
            Assert.InRange(p.position.x, -0.9001f, 0.9001f);
            Assert.InRange(p.position.y, 1.0f, 2.9001f);
            Assert.InRange(p.position.z, -0.9001f, 0.9001f);
        }

        Engine.SetField(waterfall, "_TimeStepMult", 0f);
        Frames(5);
        Assert.Equal(fluid.Select(p => p.position), Fluid().Select(p => p.position));
    }

    [Fact]
    public void KeysOneToFivePickTheDisplayModes()
    {
        // No pressure, no gravity and no static neighbours: the block keeps moving at 1, above rest density 1.
        Waterfall(ThreePoints, Vector3.zero, ("_spawnInAxis", new int3(3, 3, 1)), ("_initialSpeed", 1f), ("_gravity", 0f),
            ("_stiffnessConstant", 0f), ("_targetDensity", 1f), ("_maxVelocityDisplay", 2f), ("_maxDensityDisplay", 1f), ("_particleCol", (Color32)Color.red));
        Tap(KeyCode.Mouse0);
        // Taps one display key, checks that every obstacle particle keeps the others colour
        // (white), and returns the fluid colours.
        Color32[] Colors(KeyCode key)
        {
            Tap(key);
            Assert.All(Drawn()[..staticCount], p => Assert.Equal((Color32)Color.white, p.color));
            return Fluid().Select(p => p.color).ToArray();
        }

        Assert.All(Colors(KeyCode.Alpha1), c => Assert.Equal((Color32)Color.red, c));
        // Cells are 0.4 wide, the smoothing radius of 0.1 × 4. Particles in one cell must share a
        // colour, and the next line demands at least two colours overall.
        var byCell = Colors(KeyCode.Alpha2).Zip(Fluid(), (c, p) => (c, cell: SPHUtility.Hash.PosToCell(p.position, 0.4f))).ToArray();
        Assert.All(byCell, a => Assert.All(byCell.Where(b => b.cell.Equals(a.cell)), b => Assert.Equal(a.c, b.c)));
        Assert.True(byCell.Select(a => a.c).Distinct().Count() > 1);
        // Half the display speed gives the hue between blue and red.
        Assert.All(Colors(KeyCode.Alpha3), c => Assert.Equal((Color32)Color.green, c));
        // The density, above the rest density of 1, saturates at the display maximum of 1 and so
        // shows full red.
        Assert.All(Colors(KeyCode.Alpha4), c => Assert.Equal((Color32)Color.red, c));
        var neighbours = Colors(KeyCode.Alpha5);
        // The first fluid particle takes the particle colour, and all the other fluid particles
        // take the neighbour colour.
        Assert.Equal((Color32)Color.red, neighbours[0]);
        Assert.All(neighbours[1..], c => Assert.Equal((Color32)Color.green, c));
    }

    [Fact]
    public void RRestartsWithTheCapacityDraggedOnTheSlider()
    {
        Waterfall(ThreePoints, new Vector3(0, 0.5f, 0), ("_gravity", 0f));
        Tap(KeyCode.Mouse0);
        // The slider drag alone does not resize anything: the buffer stays at 200 + 3 until R
        // restarts the scene.
        GUI.dragTo = 300;
        Engine.Frame();
        Assert.Equal(3u + 8u, Args()[1]);
        Assert.Equal(203, ParticleBuffer.count);

        Tap(KeyCode.R);
        // After the restart only the three obstacle particles are drawn, and the buffer grows to
        // 300 + 3.
        Assert.Equal(3u, Args()[1]);
        Assert.Equal(303, ParticleBuffer.count);
        Assert.Equal("Max particles: 300", GUI.labels[0]);
    }

    [Fact]
    public void PLogsTheHashStatistics()
    {
        Waterfall(ThreePoints, new Vector3(0, 0.5f, 0));
        Engine.Frame();
        // No log appears until P is pressed.
        Assert.Empty(Debug.messages);
        Tap(KeyCode.P);
        // No fluid has spawned, so the three obstacle points are hashed alone. They lie at least 1
        // apart, more than a cell, so each fills its own cell.
        Assert.Equal("Number of non-empty cells is 3\nMax number of particles is 1\nMin number of particles is 1\n" +
            "Average number of particles per cell is 1", Assert.Single(Debug.messages));
    }

    [Fact]
    public void LateUpdateHandsTheDrawCallItsArgumentsAndOnGuiShowsTheCapacity()
    {
        Waterfall(ThreePoints, new Vector3(0, 0.5f, 0), ("_particleRadius", 0.15f));
        Engine.Frame();
        Assert.Same(particleMesh, Graphics.drawnMesh);
        Assert.Same(material, Graphics.drawnMaterial);
        // Six is the index count of the two-triangle particle mesh. Three is the instance count,
        // since only the obstacle points exist.
        Assert.Equal(new uint[] { 6, 3, 0, 0, 0 }, Args());
        Assert.Equal(203, ParticleBuffer.count);
        // The material's _Size takes the particle radius as set.
        Assert.Equal(0.15f, material.values["_Size"]);
        Assert.Equal("Max particles: 200", GUI.labels[0]);
    }

    [Fact]
    public void GizmosShowTheBoxTheSpawnBlocksAndTheirDirections()
    {
        Waterfall(ThreePoints, new Vector3(0, 0.5f, 0), ("_spawnInAxis", new int3(2, 3, 4)), ("_particleRadius", 0.125f), ("_initialSpeed", 2f));
        var spawner = Add<WaterfallSPHRectangleSpawner>(("spawnInAxis", new uint2(4, 3)), ("spacingMult", 2f), ("initialSpeed", 3f), ("debugRadius", 0.25f));
        spawner.transform.position = new Vector3(0, 1, 0);
        Engine.DrawGizmos();
        Assert.Equal(new[] {
            new GizmoRecord("sphere", new Vector3(-1, 0, -1), new Vector3(1, 0, 0), Color.white),
            new GizmoRecord("sphere", new Vector3(1, 3, 1), new Vector3(1, 0, 0), Color.white),
            new GizmoRecord("cube", new Vector3(0, 2, 0), new Vector3(0.25f, 0.5f, 0.75f), Color.red),
            new GizmoRecord("line", new Vector3(0, 2, 0), new Vector3(0, 2, 2), Color.red),
            new GizmoRecord("wirecube", new Vector3(0, 1.5f, 0), new Vector3(2, 3, 2), Color.green),
            new GizmoRecord("cube", new Vector3(0, 1, 0), new Vector3(2, 1.5f, 0.1f), Color.red),
            new GizmoRecord("line", new Vector3(0, 1, 0), new Vector3(0, 1, 3), Color.red) }, Gizmos.records);
    }

    [Fact]
    public void FlyingCameraMovesLevelTurnsAndStopsShortOfVertical()
    {
        var camera = Add<Camera>();
        camera.gameObject.AddComponent<FlyingCamera>();
        var transform = camera.transform;
        // Pitching the camera 45° downward checks that forward movement stays level.
        transform.Rotate(transform.right, 45, Space.World);
        // 20 units a second for 5 frames of 0.02 s; looking down does not lower it.
        Input.SetAxis("Forward", 1);
        Frames(5);
        Near(new Vector3(0, 0, 2), transform.position);
        Input.SetAxis("Forward", 0);
        Input.SetAxis("Side", 1);
        Input.SetAxis("Up", 1);
        Frames(5);
        // Side and up together cover 2 units along the diagonal, which is √2 on each axis.
        Near(new Vector3(MathF.Sqrt(2), MathF.Sqrt(2), 2), transform.position);
        Input.SetAxis("Side", 0);
        Input.SetAxis("Up", 0);

        // 500 degrees a second per unit of mouse movement.
        Input.Press(KeyCode.Mouse2);
        Input.SetAxis("Mouse X", 1);
        // Each frame turns 500 × 0.02 = 10°, so nine frames make 90°.
        Frames(9);
        Assert.Equal(90, transform.eulerAngles.y, 2);
        Input.SetAxis("Mouse X", 0);
        Input.SetAxis("Mouse Y", -0.5f);
        // Twenty frames at 5° each would pitch 100° past the 45° start. The angle must stop
        // between 80° and 85°, short of vertical.
        Frames(20);
        Assert.InRange(transform.eulerAngles.x, 80, 85.01f);

        Add<FlyingCamera>();
        Engine.Frame();
        // A FlyingCamera on an object with no Camera logs this message.
        Assert.Contains("No camera!", Debug.messages);
    }

    [Fact]
    public void CollidersReplaceTheListWithTheirPointsAndSkipANullListOrNoMesh()
    {
        var mesh = new Mesh { vertices = ThreePoints };
        var staticCollider = Add<SPHStaticCollider>(("_particlePostions", mesh));
        var list = new List<Vector3> { Vector3.one };
        // A null list must be skipped without throwing.
        staticCollider.GetParticlePositions(null);
        staticCollider.GetParticlePositions(list);
        // The list's earlier contents are replaced, not appended to.
        Assert.Equal(ThreePoints, list);
        Assert.Equal(3, staticCollider.GetNumberOfParticles());

        var meshCollider = Add<WaterfallSPHMeshCollider>();
        list = new List<Vector3> { Vector3.one };
        meshCollider.GetPositions(list);
        // With no mesh set, the list is left untouched.
        Assert.Equal(new[] { Vector3.one }, list);
        Engine.SetField(meshCollider, "_positionMesh", mesh);
        meshCollider.GetPositions(null);
        meshCollider.GetPositions(list);
        Assert.Equal(ThreePoints, list);
    }

    [Fact]
    public void RectangleSpawnerGivesACentredGridWithOneVelocityEach()
    {
        var spawner = Add<WaterfallSPHRectangleSpawner>(("spawnInAxis", new uint2(4, 3)), ("spacingMult", 2f), ("initialSpeed", 3f));
        // Both getters return false for a null list.
        Assert.False(spawner.GetPositions(null, 0.25f));
        Assert.False(spawner.GetVelocities(null));
        var positions = new List<Vector3>();
        var velocities = new List<Vector3>();
        Assert.True(spawner.GetPositions(positions, 0.25f));
        Assert.True(spawner.GetVelocities(velocities));

        Assert.Equal(12, positions.Count);
        // A radius of 0.25 with a multiplier of 2 spaces points 0.5 apart. Four columns then
        // centre at ±0.75, and three rows at ±0.5.
        Assert.Equal((-0.75f, 0.75f), (positions.Min(p => p.x), positions.Max(p => p.x)));
        Assert.Equal((-0.5f, 0.5f), (positions.Min(p => p.y), positions.Max(p => p.y)));
        // Each point gets the initial speed 3 along the spawner's forward axis, +z.
        Assert.Equal(Enumerable.Repeat(new Vector3(0, 0, 3), 12), velocities);
    }
}
