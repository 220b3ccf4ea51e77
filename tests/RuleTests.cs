/*
 * These tests call the SPHUtility jobs and kernels directly on NativeArrays, checking rules that a
 * scene-level test could miss. They cover hash-bucket membership, kernel cut-off at the smoothing
 * radius, negative cell flooring, velocity clamping, the CFL step and wall response. Each
 * allocates with Allocator.Persistent and disposes by hand at the end.
 */
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on, where a fault would not show in the job tests.</summary>
public class RuleTests
{
    [Fact]
    public void HashTableBucketsHoldExactlyTheirParticles()
    {
        float spacing = 0.5f;
        var particles = new NativeArray<SPHUtility.Particle>(40, Allocator.Persistent);
        for (int i = 0; i < particles.Length; i++)
            particles[i] = new SPHUtility.Particle { position = new float3(i % 5 * 0.3f - 0.6f, i / 5 * 0.2f - 0.4f, i % 3 * -0.7f) };
        var hash = new SPHUtility.Hash(particles.Length, spacing);

        // Counted, turned into running end offsets, then sorted, as SPHWaterfall.UpdateHashTable does.
        new SPHUtility.CountCellSizes { particles = particles, cellStart = hash.cellStart, spacing = spacing, tableSize = hash.tableSize }
            .Schedule(particles.Length, 1).Complete();
        // Turns counts into running totals: counts 2, 0, 3 become 2, 2, 5, the end of each bucket.
        for (int i = 0, total = 0; i < hash.cellStart.Length; i++)
            hash.cellStart[i] = total += hash.cellStart[i];
        new SPHUtility.ParticlesSort { particles = particles, cellStart = hash.cellStart, cellEntries = hash.cellEntries, spacing = spacing, tableSize = hash.tableSize }
            .Schedule(particles.Length, 1).Complete();

        for (int id = 0; id < hash.tableSize; id++)
        {
            // After sorting, each bucket is read as cellStart[id] up to cellStart[id + 1]. The
            // parallel sort may fill a bucket in any order, so the entries are ordered before
            // comparing.
            var bucket = Enumerable.Range(hash.cellStart[id], hash.cellStart[id + 1] - hash.cellStart[id]).Select(k => hash.cellEntries[k]).OrderBy(j => j);
            // Each bucket must hold exactly the particles whose position hashes to that id, with
            // none missing and none extra.
            Assert.Equal(Enumerable.Range(0, particles.Length).Where(j => hash.HashPos(particles[j].position) == id), bucket);
        }
        particles.Dispose();
        hash.cellStart.Dispose();
        hash.cellEntries.Dispose();
    }

    [Fact]
    public void KernelsVanishAtAndBeyondTheSmoothingRadius()
    {
        float h = 0.4f;
        // Wpoly6 takes the squared distance: 0.81h² is (0.9h)², just inside the radius.
        Assert.True(SPHUtility.Wpoly6(0.81f * h * h, h) > 0);
        Assert.True(SPHUtility.Wspiky_grad(0.9f * h, h) < 0);
        Assert.True(SPHUtility.Wviscosity_grad(0.9f * h, h) > 0);
        foreach (float r in new[] { h, 1.5f * h })
        {
            // At the radius and beyond, each kernel must return exactly zero, not merely a small
            // value.
            Assert.Equal(0, SPHUtility.Wpoly6(r * r, h));
            Assert.Equal(0, SPHUtility.Wspiky_grad(r, h));
            Assert.Equal(0, SPHUtility.Wviscosity_grad(r, h));
        }
    }

    [Fact]
    public void PosToCellFloorsNegativeCoordinates() =>
        Assert.Equal(new int3(-1, 0, -2), SPHUtility.Hash.PosToCell(new float3(-0.2f, 0.2f, -1.5f), 1));

    [Fact]
    public void UpdateVelocityClampsTheSpeedAndKeepsTheSquaredMaximum()
    {
        // One static particle first, then two fluid particles.
        var particles = new NativeArray<SPHUtility.Particle>(3, Allocator.Persistent);
        // Accelerations are indexed by fluid index, and particles by fluid index plus the static
        // offset of 1.
        var acceleration = new NativeArray<float3>(2, Allocator.Persistent);
        var maxVelocity = new NativeArray<float>(1, Allocator.Persistent);
        particles[0] = new SPHUtility.Particle { velocity = new float3(7, 7, 7) };
        acceleration[0] = new float3(30, 10, 40);
        acceleration[1] = new float3(0, 10, 10);
        maxVelocity[0] = float.MinValue;

        new SPHUtility.UpdateVelocity { particles = particles, acceleration = acceleration, maxVelocity = maxVelocity, deltaTime = 0.1f,
            gravityAcc = new float3(0, -10, 0), maxVel = 2, staticParticlesOffset = 1 }.Schedule(2, 1).Complete();

        Assert.Equal(new Vector3(7, 7, 7), (Vector3)particles[0].velocity);
        // Particle 1 gets 0.1 × ((30,10,40) + (0,-10,0)) = (3,0,4), length 5, which is clamped to
        // length 2 as (1.2,0,1.6).
        Assert.True(math.length(particles[1].velocity - new float3(1.2f, 0, 1.6f)) < 1e-5f);
        // Gravity cancels the upward part: 0.1 × (0,0,10) = (0,0,1), under the limit.
        Assert.True(math.length(particles[2].velocity - new float3(0, 0, 1)) < 1e-5f);
        // The stored maximum is the squared speed after clamping, 2² = 4.
        Assert.Equal(4, maxVelocity[0], 4);
        particles.Dispose();
        acceleration.Dispose();
        maxVelocity.Dispose();
    }

    [Fact]
    public void CflScalesWithRadiusOverSpeedAndIsInfiniteAtRest()
    {
        // 0.1 × 0.5 / 2 = 0.025.
        Assert.Equal(0.025f, SPHUtility.CFL(0.5f, 2, 0.1f), 6);
        // A speed of zero divides to positive infinity, so a fluid at rest sets no limit on the
        // step.
        Assert.Equal(float.PositiveInfinity, SPHUtility.CFL(1, 0, 0.1f));
    }

    [Fact]
    public void WallHitPutsTheParticleBackAndTurnsAndDampsOnlyThatComponent()
    {
        var particles = new NativeArray<SPHUtility.Particle>(2, Allocator.Persistent);
        particles[1] = new SPHUtility.Particle { position = new float3(1.05f, 0.5f, 0), velocity = new float3(2, 1, 0) };
        // The box spans x from -1 to 1, so the particle at 1.05 is past the wall less the radius,
        // at 0.9.
        new SPHUtility.ResolveBoundsCollision { particles = particles, SimBounds = new Bounds(new Vector3(0, 0.5f, 0), new Vector3(2, 1, 2)),
            particleRadius = 0.1f, dumpingFactor = 0.5f, staticParticlesOffset = 1 }.Schedule(1, 1).Complete();

        Assert.True(math.length(particles[1].position - new float3(0.9f, 0.5f, 0)) < 1e-5f);
        // Only x reverses and is damped, from 2 to -2 × 0.5 = -1, while y keeps its value of 1.
        Assert.Equal(new Vector3(-1, 1, 0), (Vector3)particles[1].velocity);
        particles.Dispose();
    }
}
