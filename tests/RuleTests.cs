using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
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
        for (int i = 0, total = 0; i < hash.cellStart.Length; i++)
            hash.cellStart[i] = total += hash.cellStart[i];
        new SPHUtility.ParticlesSort { particles = particles, cellStart = hash.cellStart, cellEntries = hash.cellEntries, spacing = spacing, tableSize = hash.tableSize }
            .Schedule(particles.Length, 1).Complete();

        for (int id = 0; id < hash.tableSize; id++)
        {
            var bucket = Enumerable.Range(hash.cellStart[id], hash.cellStart[id + 1] - hash.cellStart[id]).Select(k => hash.cellEntries[k]).OrderBy(j => j);
            Assert.Equal(Enumerable.Range(0, particles.Length).Where(j => hash.HashPos(particles[j].position) == id), bucket);
        }
        particles.Dispose();
        hash.cellStart.Dispose();
        hash.cellEntries.Dispose();
    }
}
