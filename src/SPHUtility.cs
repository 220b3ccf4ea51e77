/*
 * Supplies the pieces of a smoothed-particle hydrodynamics step: smoothing kernels, a time-step
 * bound, and Burst-compiled parallel jobs over one shared NativeArray of Particle. Particles are
 * binned into a spatial hash in two passes, counting bucket sizes and then scattering indices, so
 * that cellStart and cellEntries list each bucket's members contiguously. The density job and then
 * the acceleration job walk the cells around each particle. Velocity and then position are
 * integrated, bounds collision keeps particles in a box, and SetColors writes debug colours.
 * Indices below staticParticlesOffset are static particles; the jobs iterate over the dynamic ones
 * and add the offset, while densities and acceleration are indexed from zero.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;

using static Unity.Mathematics.math;
using System.Runtime.CompilerServices;
using System.Threading;
using Unity.Collections.LowLevel.Unsafe;

internal static class SPHUtility
{
    internal struct Particle
    {
        /*This struct has to mach the ParticleStruct from the SphSystem*/
        public float3 position;
        public float3 velocity;
        public Color32 color;

        /// <summary>
        /// Sums the field sizes, 12 + 12 + 4 = 28 bytes, with no padding, so the field types and
        /// order must stay in step with the matching struct.
        /// </summary>
        public static int Size()
        {
            return
                sizeof(float) * 3 +     // float3 position
                sizeof(float) * 3 +     // float3 velocity
                sizeof(byte) * 4;       // Color color
        }
    }

    #region KernelFuntions
    /// <summary>
    /// Poly6 kernel 315 / (64 π h^9) · (h² − r²)³. It takes the squared distance, so callers skip a
    /// square root, and it is zero at or beyond h.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Wpoly6(float r2, float h)
    {
        float hh = h * h;
        if (r2 >= hh)
            return 0.0f;

        float hr2 = hh - r2;
        hr2 = hr2 * hr2 * hr2;
        // h^9 comes from squaring twice more (h² to h⁴ to h⁸) and then multiplying by h.
        hh *= hh;
        hh *= hh;
        float h9 = hh * h;
        return 315.0f / (64.0f * PI * h9) * hr2;
    }

    /// <summary>
    /// Spiky gradient magnitude −45 / (π h^6) · (h − r)². It is never positive and falls to zero at
    /// r = h; ComputeAcceleration relies on that sign, and SetColors strips it with abs.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Wspiky_grad(float r, float h)
    {
        if (r >= h)
            return 0.0f;
        float hr = h - r;
        hr *= hr;

        float h6 = h * h * h;
        h6 *= h6;
        return -45.0f / (PI * h6) * hr;
    }

    /// <summary>
    /// Returns 45 / (π h^6) · (h − r), which falls linearly to zero at r = h; ComputeAcceleration
    /// scales neighbour velocity differences by it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Wviscosity_grad(float r, float h)
    {
        if (r >= h)
            return 0.0f;

        float h6 = h * h * h;
        h6 *= h6;
        return 45.0f / (PI * h6) * (h - r);
    }
    #endregion

    #region Constrains
    /// <summary>
    /// A fraction lambda of the time needed to cross one particle radius at the fastest speed. For
    /// example, lambda 0.4, radius 0.1 and maxV 2 give 0.02. A maxV of zero gives an infinite
    /// float.
    /// </summary>
    public static float CFL(in float lambda, in float maxV, in float particleRadius)
    {
        return lambda * (particleRadius / maxV);
    }

    [BurstCompile]
    public struct ResolveBoundsCollision : IJobParallelFor
    {
        [NativeDisableParallelForRestriction] public NativeArray<Particle> particles;
        public Bounds SimBounds;
        public float particleRadius;
        public float dumpingFactor;
        public float deltaTime;
        public int staticParticlesOffset;

        public void Execute(int i)
        {
            i += staticParticlesOffset;
            var particle = particles[i];

            var e = particle.position - (float3)SimBounds.center; //Setting origo on center 
            // t is each axis's penetration past the box shrunk by the particle radius, and zero
            // when inside. Subtracting t·sign(e) moves the centre back onto that inner face.
            var t = max(0, abs(e) - ((float3)SimBounds.extents - particleRadius));
            particle.position -= t * sign(e);
            // sign(-t) is 0 on untouched axes and −1 on penetrated ones, so the factor is 1 or
            // dumpingFactor − 1. With dumpingFactor 0.5, a velocity of 4 on a penetrated axis
            // becomes −2.
            particle.velocity *= sign(-t) * (2 - dumpingFactor) + 1;

            particles[i] = particle;
        }
    }
    #endregion

    #region Hashing
    /// <summary>
    /// Maps integer grid cells to tableSize buckets. cellStart has one extra slot so that
    /// cellStart[id + 1] bounds the last bucket too. Both arrays use Allocator.Persistent, so the
    /// owner of a Hash has to dispose them.
    /// </summary>
    public struct Hash
    {
        public int lastUpdate;
        public float spacing;
        public int tableSize;
        public NativeArray<int> cellStart;

        public NativeArray<int> cellEntries;
        public Hash(int maxEntries, float spacing)
        {
            lastUpdate = -1;
            this.spacing = spacing;
            // Having twice as many buckets as entries makes it less likely that distinct cells
            // share a bucket.
            tableSize = 2 * maxEntries;
            cellStart = new NativeArray<int>(tableSize + 1, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            cellEntries = new NativeArray<int>(tableSize, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetCellID(int3 pos, int tableSize)
        {
            return abs((pos.x * 92837111) ^ (pos.y * 689287499) ^ (pos.z * 283923481)) % tableSize;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetCellID(int3 pos)
        {
            return GetCellID(pos, tableSize);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int3 PosToCell(float3 pos, float spacing)
        {
            return (int3)floor(pos / spacing);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int3 PosToCell(float3 pos)
        {
            return PosToCell(pos, spacing);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int HashPos(float3 pos, float spacing, int tableSize)
        {
            return GetCellID(PosToCell(pos, spacing), tableSize);
        }

        public int HashPos(float3 pos)
        {
            return HashPos(pos, spacing, tableSize);
        }

    }

    //Sorting hashtable
    [BurstCompile]
    public struct CountCellSizes : IJobParallelFor
    {
        /// <summary>
        /// First hash pass: each particle adds one to its bucket's counter, so cellStart must start
        /// zeroed. ParticlesSort expects these counts to have been turned into running end offsets
        /// before it runs.
        /// </summary>
        [ReadOnly] public NativeArray<Particle> particles;
        public NativeArray<int> cellStart;
        public float spacing;
        public int tableSize;

        public unsafe void Execute(int i)
        {
            // Parallel iterations can land in the same cell, so the count is added atomically.
            Interlocked.Increment(ref ((int*)cellStart.GetUnsafePtr())[Hash.HashPos(particles[i].position, spacing, tableSize)]);
        }
    }

    [BurstCompile]
    public struct ParticlesSort : IJobParallelFor
    {
        /// <summary>
        /// Example: bucket sizes 2 and 3 give end offsets 2 and 5. The three particles of bucket 1
        /// take slots 4, 3 and 2 in whatever order the threads run, which leaves cellStart[1] = 2.
        /// </summary>
        [ReadOnly] public NativeArray<Particle> particles;
        public NativeArray<int> cellStart;
        [WriteOnly]
        [NativeDisableParallelForRestriction] public NativeArray<int> cellEntries;
        public float spacing;
        public int tableSize;

        public unsafe void Execute(int i)
        {
            // cellStart holds each bucket's running end offset; every particle claims the slot below
            // it, so once all are sorted cellStart[id] is the start of bucket id.
            int slot = Interlocked.Decrement(ref ((int*)cellStart.GetUnsafePtr())[Hash.HashPos(particles[i].position, spacing, tableSize)]);
            cellEntries[slot] = i;
        }
    }
    #endregion

    [BurstCompile]
    public struct ComputeDensity : IJobParallelFor
    {
        [ReadOnly] public NativeArray<Particle> particles;

        [ReadOnly] public NativeArray<int> cellStart;
        [ReadOnly] public NativeArray<int> cellEntries;
        public float spacing;
        public int tableSize;

        public float smoothingRadius;
        public float mass;
        public int staticParticlesOffset;

        [WriteOnly] public NativeArray<float> densities;
        /// <summary>
        /// Sums Poly6 over every hashed particle in the cells spanning ±smoothingRadius, including
        /// the particle itself at r = 0, then multiplies by mass. The hash must be rebuilt from the
        /// current positions first.
        /// </summary>
        public void Execute(int i)
        {
            i += staticParticlesOffset;
            float density = 0.0f;
            int cellIdx;
            int3 cellMin = Hash.PosToCell(particles[i].position - smoothingRadius, spacing);
            int3 cellMax = Hash.PosToCell(particles[i].position + smoothingRadius, spacing);

            for (int x = cellMin.x; x <= cellMax.x; ++x)
                for (int y = cellMin.y; y <= cellMax.y; ++y)
                    for (int z = cellMin.z; z <= cellMax.z; ++z)
                    {
                        int cellID = Hash.GetCellID(new int3(x, y, z), tableSize);
                        // Other cells that collide into a visited bucket bring in distant
                        // particles, but Wpoly6 gives them zero weight beyond the radius.
                        for (cellIdx = cellStart[cellID]; cellIdx < cellStart[cellID + 1]; ++cellIdx)
                        {
                            int j = cellEntries[cellIdx];            // Particle idx inside cell  
                            var xij = particles[i].position - particles[j].position;
                            float r2 = lengthsq(xij);

                            density += Wpoly6(r2, smoothingRadius);
                        }
                    }

            densities[i - staticParticlesOffset] = density * mass;
        }
    }

    [BurstCompile]
    public struct ComputeAcceleration : IJobParallelFor
    {
        [ReadOnly] public NativeArray<Particle> particles;
        [ReadOnly] public NativeArray<float> densities;

        [ReadOnly]
        [NativeDisableParallelForRestriction] public NativeArray<int> cellStart;
        [ReadOnly]
        [NativeDisableParallelForRestriction] public NativeArray<int> cellEntries;
        public float spacing;
        public int tableSize;

        public float smoothingRadius;
        public float mass;

        public float restDensity;
        public float stiffnessConst;

        public float viscosity;
        public int staticParticlesOffset;

        [WriteOnly] public NativeArray<float3> acceleration;

        /// <summary>
        /// Needs the densities from ComputeDensity for this step, so that job must have completed.
        /// </summary>
        public void Execute(int i)
        {
            var ii = i + staticParticlesOffset;
            // The +1 keeps the seed non-zero, which Unity.Mathematics.Random requires. The stream
            // supplies a direction for coincident particles, where normalizing a zero vector would
            // give NaN.
            var rnd = new Unity.Mathematics.Random((uint)i + 1);

           float3 pressureAcc = float3.zero;
            float3 viscosityAcc = float3.zero;

            float rho_deviation = m_GetDenDeviation(densities[i]);

            var cellMin = Hash.PosToCell(particles[ii].position - smoothingRadius, spacing);
            var cellMax = Hash.PosToCell(particles[ii].position + smoothingRadius, spacing);
            for (int x = cellMin.x; x <= cellMax.x; ++x)
                for (int y = cellMin.y; y <= cellMax.y; ++y)
                    for (int z = cellMin.z; z <= cellMax.z; ++z)
                    {
                        int cellID = Hash.GetCellID(new int3(x, y, z), tableSize);
                        for (int cellIdx = cellStart[cellID]; cellIdx < cellStart[cellID + 1]; ++cellIdx)
                        {
                            var j = cellEntries[cellIdx];
                            if (j == ii)
                                continue;

                            var xij = particles[ii].position - particles[j].position;
                            var r = length(xij);
                            var nij = r == 0 ? rnd.NextFloat3Direction() : normalize(xij);

                            // Static neighbours have no stored density and count as being at rest,
                            // so their own pressure term is zero and only particle i's pressure
                            // pushes against them.
                            float density_j = j < staticParticlesOffset ? restDensity : densities[j - staticParticlesOffset];

                            viscosityAcc += (particles[j].velocity - particles[ii].velocity) / density_j * Wviscosity_grad(r, smoothingRadius);
                            // Wspiky_grad is negative, so each term points from i toward j, and
                            // the negation below turns it into a push away. For j on the +x side,
                            // nij is −x and the term is +x before negation.
                            pressureAcc += nij * m_symmetricPressure(rho_deviation, densities[i], density_j) * Wspiky_grad(r, smoothingRadius);
                        }
                    }

            pressureAcc *= stiffnessConst * mass;
            viscosityAcc *= mass * viscosity;
            acceleration[i] = -pressureAcc + viscosityAcc;
        }
        /// <summary>
        /// Clamping at zero means a particle below rest density exerts no pressure, so pressure
        /// never pulls particles together.
        /// </summary>
        private float m_GetDenDeviation(in float rho) { return max(0.0f, rho - restDensity); }
        /// <summary>
        /// The form ddᵢ/ρᵢ² + ddⱼ/ρⱼ² is the same for both members of a pair, so two dynamic
        /// particles receive equal and opposite pressure terms.
        /// </summary>
        private float m_symmetricPressure(in float dd_i, in float rho_i, in float rho_j) { return dd_i / (rho_i * rho_i) + m_GetDenDeviation(rho_j) / (rho_j * rho_j); }
    }

    [BurstCompile]
    public struct UpdateVelocity : IJobParallelFor
    {
        [ReadOnly] public NativeArray<float3> acceleration;
        [NativeDisableParallelForRestriction] public NativeArray<Particle> particles;
        public float deltaTime;
        public float3 gravityAcc;

        /// <summary>
        /// Iterations only ever raise maxVelocity[0], so it must be reset before scheduling to
        /// measure this step alone.
        /// </summary>
        [NativeDisableParallelForRestriction] public NativeArray<float> maxVelocity;
        public float maxVel;
        public int staticParticlesOffset;

        public void Execute(int i)
        {
            var ii = i + staticParticlesOffset;
            var p = particles[ii];
            // acceleration holds only dynamic particles, indexed from zero.
            p.velocity += (acceleration[i] + gravityAcc) * deltaTime;

            // Clamps the speed to maxVel, keeping the direction.
            float speedSq = lengthsq(p.velocity);
            // Example: velocity (3,4,0) with maxVel 2 has speedSq 25 > 4, so it is scaled by 2/5
            // to (1.2,1.6,0).
            if (speedSq > maxVel * maxVel)
            {
                p.velocity *= maxVel / sqrt(speedSq);
                speedSq = maxVel * maxVel;
            }
            // Kept squared; the time step takes the square root of the pass's maximum.
            maxVelocity[0] = max(maxVelocity[0], speedSq);

            particles[ii] = p;
        }
    }

    [BurstCompile]
    public struct UpdatePosition : IJobParallelFor
    {
        [NativeDisableParallelForRestriction] public NativeArray<Particle> particles;
        public float deltaTime;
        public int staticParticlesOffset;


        /// <summary>
        /// Moves by the velocity that UpdateVelocity already changed this step, so it must run
        /// after that job. For example, a velocity of 2 over a deltaTime of 0.01 moves 0.02.
        /// </summary>
        public void Execute(int i)
        {
            i += staticParticlesOffset;
            var p = particles[i];
            p.position += p.velocity * deltaTime;
            particles[i] = p;
        }
    }

    /// <summary>
    /// The four NEIGH_ values share one branch in SetColors; their weighting comes from NP.kernel,
    /// not from the display value.
    /// </summary>
    public enum ParticleDisplayOption
    {
        COLOR, RANDOM, CELLIDX,
        NEIGH_CONST, NEIGH_POLY, NEIGH_SPIKY, NEIGH_VISCOSITY,
        VELOCITY, DENSITY
    }

    [BurstCompile]
    public struct SetColors : IJobParallelFor
    {
        [NativeDisableParallelForRestriction] public NativeArray<Particle> particles;
        [ReadOnly] public NativeArray<float> densities;
        public float spacing;
        public int tableSize;

        public struct NeighboursParams
        {
            public enum Kernel { CONSTANT, POLY6, SPIKY, VISCOSITY }

            /// <summary>
            /// The cell box searched around particleIdx. When inside is true, particles get a hard
            /// in-or-out colour instead of a blend by kernel weight.
            /// </summary>
            public int3 minCell;
            public int3 maxCell;

            public int particleIdx;
            public float smoothingRadius;
            public Kernel kernel;
            public bool inside;

            public Color32 particleCol;
            public Color32 neighbourCol;
            public Color32 othersCol;
        }

        public NeighboursParams NP;

        public float maxVelocityDisplay;
        public float maxDensityDisplay;
        public float restDensity;

        public ParticleDisplayOption display;
        public int staticParticlesOffset;
        public void Execute(int i)
        {
            i += staticParticlesOffset;
            var P = particles[i];
            switch (display)
            {
                case ParticleDisplayOption.COLOR:
                    P.color = NP.particleCol;
                    break;
                case ParticleDisplayOption.RANDOM:
                    // Adding 1 keeps the seed non-zero for index 0. NextInt(255) yields 0 to 254,
                    // which gives each index a fixed colour.
                    var rnd = new Unity.Mathematics.Random((uint)i * 100 + 1);
                    P.color.r = (byte)rnd.NextInt(255);
                    P.color.g = (byte)rnd.NextInt(255);
                    P.color.b = (byte)rnd.NextInt(255);
                    break;
                case ParticleDisplayOption.CELLIDX:
                    int key = Hash.HashPos(P.position, spacing, tableSize);
                    // Seeding by bucket id gives the same colour to every particle in one bucket,
                    // including cells that collide into it.
                    var rng = new Unity.Mathematics.Random((uint)key * 100 + 1);
                    P.color.r = (byte)rng.NextInt(255);
                    P.color.g = (byte)rng.NextInt(255);
                    P.color.b = (byte)rng.NextInt(255);
                    break;
                case ParticleDisplayOption.NEIGH_CONST:
                case ParticleDisplayOption.NEIGH_POLY:
                case ParticleDisplayOption.NEIGH_SPIKY:
                case ParticleDisplayOption.NEIGH_VISCOSITY:
                    if (i == NP.particleIdx)
                    {
                        P.color = NP.particleCol;
                    }
                    else
                    {
                        // A particle counts as a candidate when its bucket matches any cell in the
                        // box, so bucket collisions can tint it. Kernel weights fade out those
                        // beyond the radius.
                        int key2 = Hash.HashPos(P.position, spacing, tableSize);
                        var p = particles[NP.particleIdx];
                        P.color = NP.othersCol;

                        for (int x = NP.minCell.x; x <= NP.maxCell.x; ++x)
                            for (int y = NP.minCell.y; y <= NP.maxCell.y; ++y)
                                for (int z = NP.minCell.z; z <= NP.maxCell.z; ++z)
                                    if (Hash.GetCellID(new int3(x,y,z), tableSize) == key2)
                                    {
                                        var w = GetWeight(NP.kernel, p.position - P.position, NP.smoothingRadius);
                                        // step(w, 0) is 1 when w ≤ 0, so with inside set the blend
                                        // factor is 1 for any positive weight and 0 otherwise.
                                        // Color32.Lerp clamps weights above 1.
                                        P.color = Color32.Lerp(NP.othersCol, NP.neighbourCol, NP.inside ? (1.0f - step(w, 0.0f)) : w);
                                        // Pushing all three counters past their ends exits every
                                        // loop after the first match.
                                        x = NP.maxCell.x + 1; y = NP.maxCell.y + 1; z = NP.maxCell.z + 1;
                                    }
                    }
                    break;

                case ParticleDisplayOption.VELOCITY:
                    // Hue runs from 0.66 (blue) for particles at rest down to 0 (red) at
                    // maxVelocityDisplay and above.
                    P.color = Color.HSVToRGB((1.0f - min(1,length(P.velocity) / maxVelocityDisplay)) * 0.66666f, 1, 1);
                    break;

                case ParticleDisplayOption.DENSITY:
                    // Example: restDensity 1000, density 950 and maxDensityDisplay 100 give 0.5,
                    // halfway from white to blue. Denser particles shade toward red.
                    float density_deviation = (restDensity - densities[i - staticParticlesOffset]) / maxDensityDisplay;
                    if (density_deviation > 0)
                        P.color = Color32.Lerp(Color.white, Color.blue, min(1, density_deviation));
                    else
                        P.color = Color32.Lerp(Color.white, Color.red, min(1, -density_deviation));
                    break;
            }
            particles[i] = P;
        }
        private float GetWeight(in NeighboursParams.Kernel k, float3 r, float h)
        {
            // Poly6 takes the squared distance and the others take the plain distance. Spiky
            // values are negative, so abs turns them into a usable blend weight.
            switch (k)
            {
                case NeighboursParams.Kernel.CONSTANT: return 1.0f;
                case NeighboursParams.Kernel.POLY6: return Wpoly6(dot(r, r), h);
                case NeighboursParams.Kernel.SPIKY: return abs(Wspiky_grad(length(r), h));
                case NeighboursParams.Kernel.VISCOSITY: return Wviscosity_grad(length(r), h);
                default: return 0.0f;
            }
        }
    }

}
