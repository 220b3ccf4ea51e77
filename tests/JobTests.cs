using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

/// <summary>One test a job, through the scripts as the engine joins them.</summary>
public class JobTests : Scene
{
    [Fact]
    public void RectangleSpawnerGivesACentredGridWithOneVelocityEach()
    {
        var spawner = Add<WaterfallSPHRectangleSpawner>(("spawnInAxis", new uint2(4, 3)), ("spacingMult", 2f), ("initialSpeed", 3f));
        Assert.False(spawner.GetPositions(null, 0.25f));
        Assert.False(spawner.GetVelocities(null));
        var positions = new List<Vector3>();
        var velocities = new List<Vector3>();
        Assert.True(spawner.GetPositions(positions, 0.25f));
        Assert.True(spawner.GetVelocities(velocities));

        Assert.Equal(12, positions.Count);
        Assert.Equal((-0.75f, 0.75f), (positions.Min(p => p.x), positions.Max(p => p.x)));
        Assert.Equal((-0.5f, 0.5f), (positions.Min(p => p.y), positions.Max(p => p.y)));
        Assert.Equal(Enumerable.Repeat(new Vector3(0, 0, 3), 12), velocities);
    }
}
