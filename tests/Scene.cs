using System.Linq;
using UnityEngine;
using Unity.Mathematics;
using Xunit;

// The engine stand-in keeps one frame loop, time and input for the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds objects as a Unity scene holds them, on a fresh engine, and reads what was drawn.</summary>
public abstract class Scene
{
    protected readonly Material material = new Material();
    protected readonly Mesh particleMesh = new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 2, 3, 0 } };
    protected Transform spawnPoint, obstacle;
    protected int staticCount;

    protected Scene() => Engine.Reset();

    protected static T Add<T>(params (string field, object value)[] fields) where T : Component, new()
    {
        T component = new GameObject(typeof(T).Name).AddComponent<T>();
        foreach (var (field, value) in fields)
            Engine.SetField(component, field, value);
        return component;
    }

    protected static Transform At(Vector3 position)
    {
        Transform transform = new GameObject("Point").transform;
        transform.position = position;
        return transform;
    }

    /// <summary>
    /// A box from (-1, 0, -1) to (1, 3, 1) with a spawn point at (0, 2, 0) and an obstacle of the given
    /// points at obstaclePosition; the fields given last override the scene's values.
    /// </summary>
    protected SPHWaterfall Waterfall(Vector3[] obstaclePoints, Vector3 obstaclePosition, params (string, object)[] overrides)
    {
        var collider = Add<SPHStaticCollider>(("_particlePostions", new Mesh { vertices = obstaclePoints }));
        obstacle = collider.transform;
        obstacle.position = obstaclePosition;
        staticCount = obstaclePoints.Length;
        spawnPoint = At(new Vector3(0, 2, 0));
        return Add<SPHWaterfall>(new (string, object)[] {
            ("_volumeMin", At(new Vector3(-1, 0, -1))), ("_volumeMax", At(new Vector3(1, 3, 1))), ("_spawnPoint", spawnPoint),
            ("_staticColliders", new[] { collider }), ("_particleMesh", particleMesh), ("_material", material),
            ("_maxFluidParticles", 200), ("_spawnInAxis", new int3(2, 2, 2)), ("_particleRadius", 0.1f), ("_smoothingRadiusMult", 4f),
            ("_mass", 8f), ("_targetDensity", 1000f), ("_stiffnessConstant", 200f), ("_gravity", 9.81f), ("_minTimeStep", 0.002f),
            ("_particleCol", (Color32)Color.blue), ("_neighbourCol", (Color32)Color.green), ("_othersCol", (Color32)Color.white) }
            .Concat(overrides).ToArray());
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Frame();
    }

    protected static void Tap(KeyCode key)
    {
        Input.Press(key);
        Engine.Frame();
        Input.Release(key);
    }

    protected static uint[] Args()
    {
        var args = new uint[5];
        Graphics.drawnArgs.GetData(args);
        return args;
    }

    protected ComputeBuffer ParticleBuffer => (ComputeBuffer)material.values["_particles"];

    /// <summary>The drawn particles: static ones first, then the fluid.</summary>
    private protected SPHUtility.Particle[] Drawn()
    {
        var particles = new SPHUtility.Particle[ParticleBuffer.count];
        ParticleBuffer.GetData(particles);
        return particles[..(int)Args()[1]];
    }

    private protected SPHUtility.Particle[] Fluid() => Drawn()[staticCount..];

    /// <summary>A flat grid of points 0.1 apart, n by n, centred on the origin in the XZ plane.</summary>
    protected static Vector3[] Plate(int n) =>
        Enumerable.Range(0, n * n).Select(i => new Vector3((i % n - (n - 1) / 2f) * 0.1f, 0, (i / n - (n - 1) / 2f) * 0.1f)).ToArray();
}
