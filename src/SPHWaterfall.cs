/*
 * Runs a particle fluid simulation on the Unity job system and draws it with GPU instancing. One
 * persistent particle array holds the static collider particles first and the fluid particles
 * after them, so the fluid jobs run over _currFluidParticles items and receive the static count as
 * an offset. FixedUpdate advances simulated time in adaptive sub-steps, each chaining position,
 * bounds collision, hashing, density, acceleration and velocity jobs. Update spawns fluid and
 * handles debug keys and reset, and LateUpdate colours and uploads particles for drawing; InitSim
 * must run first.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

using Particle = SPHUtility.Particle;
using Bounds = UnityEngine.Bounds;
using Hash = SPHUtility.Hash;
using UpdateVelocity = SPHUtility.UpdateVelocity;
using ResolveBoundsCollision = SPHUtility.ResolveBoundsCollision;
using CountCellSizes = SPHUtility.CountCellSizes;
using ParticlesSort = SPHUtility.ParticlesSort;
using ComputeAcceleration = SPHUtility.ComputeAcceleration;
using ComputeDensity = SPHUtility.ComputeDensity;
using UpdatePosition = SPHUtility.UpdatePosition;
using SetColors = SPHUtility.SetColors;

public class SPHWaterfall : MonoBehaviour
{
    //  Data structures
    private NativeArray<Particle> _particles;
    /// <summary>
    /// _densities and _acceleration are sized for fluid particles only, while the jobs that fill
    /// them also receive the static particle offset.
    /// </summary>
    private NativeArray<float> _densities;
    private NativeArray<float3> _acceleration;
    /// <summary>
    /// Single-element array through which the velocity job reports a maximum each step; FixedUpdate
    /// takes its square root to size the next time step.
    /// </summary>
    private NativeArray<float> _maxVelocity;
    private JobHandle _updateVelocityJH;

    private Bounds _simBounds;

    //  Step tracking
    private int step;

    //  Simulation constants
    [Header("Simulation")]
    [SerializeField]
    private int _maxFluidParticles = 1000;
    [SerializeField]
    private float _spawnSpacingMult = 2;
    [SerializeField]
    private int3 _spawnInAxis;

    [SerializeField]
    private float _spawnCooldown;
    private float _lastSpawnTime;

    /// <summary>
    /// Copied from _maxFluidParticles in InitSim and fixing the array capacity, so the on-screen
    /// slider only takes effect on the next reset.
    /// </summary>
    private int _currMaxFluidParticles;
    private int _currFluidParticles;

    [SerializeField, Range(0.01f, 0.5f)]
    private float _particleRadius = 0.1f;
    [SerializeField, Range(0.001f, 0.1f)]
    private float _minTimeStep;
    [SerializeField, Range(1, 20)]
    private float _maxVelocityMult = 5;

    private float _TimeStep;
    private float _currTime;

    //  Simulation spawning
    [SerializeField]
    private Transform _volumeMin;
    [SerializeField]
    private Transform _volumeMax;

    [SerializeField]
    private Transform _spawnPoint;
    [SerializeField, Range(0f, 40f)]
    private float _initialSpeed;

    //  SPH constants
    [SerializeField]
    private float _targetDensity = 1000;
    [SerializeField]
    private float _stiffnessConstant = 2000;
    [SerializeField, Range(0.001f, 5f)]
    private float _viscosity = 1f;
    [SerializeField, Range(0, 15)]
    private float _smoothingRadiusMult;
    [SerializeField, Range(0, 10)]
    private float _gravity = 1;

    private float _smoothingRadius;

    //  Iteration settings
    [SerializeField, Range(0f, 2f)]
    private float _TimeStepMult = 1;
    [SerializeField, Range(0f, 2f)]
    private float _CFLConstant = 1;

    //  Colliders
    [Header("Collision")]
    [SerializeField, Range(0f, 1)]
    private float _dumpingFactor = 0.5f;
    [SerializeField]
    private SPHStaticCollider[] _staticColliders;
    /// <summary>
    /// Total particle count over all static colliders; these fill the front of _particles, before
    /// any fluid.
    /// </summary>
    private int _staticParticles;

    private Hash _hash;
    [SerializeField, Range(1, 5)]
    private float _hashSpacingMult = 1;
    [SerializeField, Range(0.1f, 1000)]
    private float _mass = 200;

    //  Rendering
    [Header("Rendering")]
    [SerializeField]
    private Mesh _particleMesh;
    [SerializeField]
    private Material _material;
    private ComputeBuffer _particleBuffer;
    /// <summary>
    /// Indirect draw arguments: index count, instance count, start index, base vertex and start
    /// instance, refilled every frame in UpdateBuffers.
    /// </summary>
    private uint[] args = new uint[5] { 0, 0, 0, 0, 0 };
    private ComputeBuffer _argsBuffer;

    //  Debugging
    [Header("Debugging")]
    [SerializeField]
    private SPHUtility.ParticleDisplayOption _displayOption;

    [SerializeField]
    private int _fluidParticleIdx;
    [SerializeField]
    private bool _insideKernel;
    [SerializeField]
    private Color32 _particleCol;
    [SerializeField]
    private Color32 _neighbourCol;
    [SerializeField]
    private Color32 _othersCol;

    [SerializeField]
    private float _maxVelocityDisplay;
    [SerializeField]
    private float _maxDensityDisplay;

    /// <summary>
    /// Exponential moving average of frame time with weight 0.02, roughly the last 50 frames, shown
    /// by OnGUI.
    /// </summary>
    private float _deltaTimeMovingAverage50;

    private void Awake()
    {
    }

    private void Start()
    {
        InitSim();
        // Holds five uints whatever the particle count, so a reset does not recreate it.
        _argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
    }

    private void InitSim()
    {
        _currMaxFluidParticles = _maxFluidParticles;
        _currFluidParticles = 0;
        ComputeBounds();
        _currTime = Time.fixedTime;
        //  Particles
        _staticParticles = 0;
        for (int i = 0; i < _staticColliders.Length; i++)
        {
            _staticParticles += _staticColliders[i].GetNumberOfParticles();
        }
        // Setting the last spawn time one cooldown in the past lets a click spawn as soon as play
        // starts.
        _lastSpawnTime = -_spawnCooldown;
        // Capacity is static plus maximum fluid particles; fluid slots start empty and fill from
        // index _staticParticles upward as particles spawn.
        _particles = new NativeArray<Particle>(_staticParticles + _currMaxFluidParticles, Allocator.Persistent);
        _densities = new NativeArray<float>(_currMaxFluidParticles, Allocator.Persistent);
        _acceleration = new NativeArray<float3>(_currMaxFluidParticles, Allocator.Persistent);
        _maxVelocity = new NativeArray<float>(1, Allocator.Persistent);

        //  Hash
        _hash = new Hash(_currMaxFluidParticles + _staticParticles, _smoothingRadius * _hashSpacingMult);

        // Static colliders

        int index = 0;
        List<Vector3> colliderPositions = new List<Vector3>(2048);
        // One Particle template is reused and only its position changes, so every static particle
        // gets zero velocity and white colour.
        Particle p = new Particle();
        p.velocity = Vector3.zero;
        p.color = Color.white;
        for (int s = 0; s < _staticColliders.Length; s++)
        {
            colliderPositions.Clear();
            _staticColliders[s].GetParticlePositions(colliderPositions);
            // Collider positions are local to each collider and are moved to world space with its
            // matrix; index keeps running across colliders so they pack back to back.
            Matrix4x4 l2w = _staticColliders[s].transform.localToWorldMatrix;
            for (int i = 0; i < colliderPositions.Count; i++, index++)
            {
                p.position = l2w.MultiplyPoint(colliderPositions[i]);
                _particles[index] = p;
            }
        }

        //  Instancing
        if (_particleBuffer != null)
        {
            _particleBuffer.Dispose();
        }
        // The GPU buffer mirrors the whole particle array, static and fluid, with Particle.Size()
        // as stride; an old buffer is disposed first on reset.
        _particleBuffer = new ComputeBuffer(_currMaxFluidParticles + _staticParticles, Particle.Size());
    }

    private void Update()
    {
        //  Dynamically spawn particles at spawn position
        _deltaTimeMovingAverage50 = 0.98f * _deltaTimeMovingAverage50 + 0.02f * Time.deltaTime;

        // Holding the left mouse button emits one grid per cooldown interval.
        if (Input.GetKey(KeyCode.Mouse0) && (Time.time - _lastSpawnTime > _spawnCooldown))
        {
            Particle particle = new Particle();
            float spacing = _particleRadius * _spawnSpacingMult;
            // offset is the span between the outer particles per axis, and subtracting half of it
            // centres the grid on the spawn point: with 3 per axis and spacing 0.2, offset is 0.4
            // and local x runs -0.2, 0, 0.2.
            float3 offset = (_spawnInAxis - 1) * spacing;
            Matrix4x4 l2w = _spawnPoint.localToWorldMatrix;
            // Every loop also checks capacity, so a grid that does not fit is cut off once the
            // fluid slots are full.
            for (int x = 0; x < _spawnInAxis.x && _currFluidParticles < _currMaxFluidParticles; x++)
            {
                for (int y = 0; y < _spawnInAxis.y && _currFluidParticles < _currMaxFluidParticles; y++)
                {
                    for (int z = 0; z < _spawnInAxis.z && _currFluidParticles < _currMaxFluidParticles; z++)
                    {
                        particle.position = l2w.MultiplyPoint(new float3(x, y, z) * spacing + (-offset) * 0.5f);
                        particle.velocity = _spawnPoint.forward * _initialSpeed;

                        _particles[_staticParticles + _currFluidParticles] = particle;
                        _currFluidParticles++;
                    }
                }
            }


            _lastSpawnTime = Time.time;
        }

        //  Change debug modes
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            _displayOption = SPHUtility.ParticleDisplayOption.COLOR;
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            _displayOption = SPHUtility.ParticleDisplayOption.CELLIDX;
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            _displayOption = SPHUtility.ParticleDisplayOption.VELOCITY;
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            _displayOption = SPHUtility.ParticleDisplayOption.DENSITY;
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            _displayOption = SPHUtility.ParticleDisplayOption.NEIGH_CONST;
        }

        //  Reset
        if (Input.GetKeyDown(KeyCode.R))
        {
            // Frees every native allocation, the hash arrays through its fields, before InitSim
            // reallocates them with the current _maxFluidParticles.
            _particles.Dispose();
            _densities.Dispose();
            _acceleration.Dispose();
            _maxVelocity.Dispose();
            _hash.cellStart.Dispose();
            _hash.cellEntries.Dispose();
            InitSim();
        }
    }

    private void FixedUpdate()
    {
        // Sub-steps until simulated time reaches Unity's fixed time; each step length comes from
        // the CFL condition, so fast fluid takes more, shorter steps.
        while (_currTime < Time.fixedTime)
        {
            try
            {
                // Smoothing radius and hash cell size are recomputed every sub-step from the
                // inspector values, replacing the spacing set when the hash was built.
                _smoothingRadius = _particleRadius * _smoothingRadiusMult;
                _hash.spacing = _smoothingRadius * _hashSpacingMult;

                // A zero _TimeStepMult pauses the simulation: the else branch jumps simulated time
                // to the fixed time so the loop ends.
                if (_TimeStepMult > 0)
                {
                    // Before the first step a full hash, density, acceleration and velocity pass
                    // runs so _maxVelocity holds a value for the CFL step below.
                    if (step == 0) //  First step
                    {
                        _updateVelocityJH = UpdateVel(ComputeAcc(ComputeDens(UpdateHashTable(new JobHandle()))));
                        _updateVelocityJH.Complete();
                    }
                    _TimeStep = SPHUtility.CFL(_CFLConstant, math.sqrt(_maxVelocity[0]), _particleRadius);

                    // A step shorter than the fixed delta is raised to at least _minTimeStep, a
                    // longer one is capped at the fixed delta: with 0.02 and 0.001, a CFL step of
                    // 0.005 stays, 0.0005 becomes 0.001 and 0.05 becomes 0.02.
                    if (_TimeStep < Time.fixedDeltaTime)
                    {
                        _TimeStep = max(_minTimeStep, _TimeStep);
                    }
                    else
                    {
                        _TimeStep = Time.fixedDeltaTime;
                    }

                    step += 1;
                    // Simulated time advances by the unscaled step while the jobs integrate with
                    // _TimeStep * _TimeStepMult, so the multiplier changes how far the fluid moves
                    // per step but not the number of sub-steps.
                    _currTime += _TimeStep;
                    // Order per sub-step: move with the previous velocity, push back inside
                    // bounds, rehash at the new positions, then density, acceleration and
                    // velocity, which comes last so its maximum feeds the next CFL step.
                    JobHandle updatePosJH = UpdatePos(_updateVelocityJH);
                    JobHandle updateCollisionsJH = ResolveBoundsCollision(updatePosJH);
                    JobHandle hashJH = UpdateHashTable(updateCollisionsJH);
                    JobHandle computeDensityJH = ComputeDens(hashJH);
                    JobHandle computeAccJH = ComputeAcc(computeDensityJH);
                    _updateVelocityJH = UpdateVel(computeAccJH);
                    _updateVelocityJH.Complete();
                }
                else
                {
                    _currTime = Time.fixedTime;
                }

            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        // Any overshoot from the last sub-step is dropped by snapping to the fixed time.
        _currTime = Time.fixedTime;
    }

    private void LateUpdate()
    {
        // The velocity chain must finish before the main thread reads _particles below or hands
        // them to the colour job.
        _updateVelocityJH.Complete();

        // NeighboursParams describe one debug particle, picked by _fluidParticleIdx counted among
        // fluid particles, and the cell range covering its smoothing radius; the kernel follows
        // the display option, falling back to CONSTANT.
        SetColors SC = new SetColors
        {
            particles = _particles,
            densities = _densities,
            display = _displayOption,
            spacing = _hash.spacing,
            tableSize = _hash.tableSize,
            maxDensityDisplay = _maxDensityDisplay,
            maxVelocityDisplay = _maxVelocityDisplay,
            restDensity = _targetDensity,
            staticParticlesOffset = _staticParticles,
            NP = new SetColors.NeighboursParams
            {
                particleIdx = _fluidParticleIdx + _staticParticles,
                smoothingRadius = _smoothingRadius,
                inside = _insideKernel,
                minCell = Hash.PosToCell(_particles[_fluidParticleIdx + _staticParticles].position - _smoothingRadius, _hash.spacing),
                maxCell = Hash.PosToCell(_particles[_fluidParticleIdx + _staticParticles].position + _smoothingRadius, _hash.spacing),
                neighbourCol = _neighbourCol,
                particleCol = _particleCol,
                othersCol = _othersCol,
                kernel = _displayOption switch
                {
                    SPHUtility.ParticleDisplayOption.NEIGH_POLY => SetColors.NeighboursParams.Kernel.POLY6,
                    SPHUtility.ParticleDisplayOption.NEIGH_SPIKY => SetColors.NeighboursParams.Kernel.SPIKY,
                    SPHUtility.ParticleDisplayOption.NEIGH_VISCOSITY => SetColors.NeighboursParams.Kernel.VISCOSITY,
                    _ => SetColors.NeighboursParams.Kernel.CONSTANT
                }
            },
        };

        // Only fluid particles are coloured, and the job is completed at once because
        // UpdateBuffers copies _particles to the GPU right after.
        JobHandle colorHandle = SC.Schedule(_currFluidParticles, 1);
        colorHandle.Complete();

        //  Update size
        _material.SetFloat("_Size", _particleRadius);

        //  Render particles
        UpdateBuffers();
        // Culling bounds are a 1000-unit cube at the origin rather than the simulation volume.
        Graphics.DrawMeshInstancedIndirect(
            _particleMesh, 0, _material,
            new Bounds(float3.zero, Vector3.one * 1000),
             _argsBuffer, 0
        );
    }

    /// <summary>
    /// Draws the volume corners, the red spawn grid extent and initial-speed line in spawn-point
    /// space, and a green box for the simulation bounds.
    /// </summary>
    private void OnDrawGizmos()
    {
        //  Calculate bounding box 
        Vector3 boxPos = (_volumeMin.position + _volumeMax.position) * 0.5f;

        Gizmos.color = Color.white;
        Gizmos.DrawSphere(_volumeMin.position, 1);
        Gizmos.DrawSphere(_volumeMax.position, 1);

        Matrix4x4 mat = Gizmos.matrix;
        Gizmos.matrix = _spawnPoint.localToWorldMatrix;
        Gizmos.color = Color.red;
        float spacing = _particleRadius * _spawnSpacingMult;
        float3 offset = (_spawnInAxis - 1) * spacing;
        Gizmos.DrawCube(Vector3.zero, offset);
        Gizmos.DrawLine(Vector3.zero, _initialSpeed * Vector3.forward);
        Gizmos.matrix = mat;

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(boxPos, _volumeMax.position - _volumeMin.position);
    }

    private void ComputeBounds()
    {
        // Sorts the two corner transforms component-wise so _volumeMin holds the lower corner and
        // _volumeMax the upper, writing them back; temp keeps the original minimum. Run every
        // sub-step, so moving the transforms reshapes the bounds live.
        float3 temp = _volumeMin.position;
        _volumeMin.position = math.min(_volumeMin.position, _volumeMax.position);
        _volumeMax.position = math.max(_volumeMax.position, temp);
        _simBounds.SetMinMax(_volumeMin.position, _volumeMax.position);
    }

    private void UpdateBuffers()
    {
        if (_particleMesh != null)
        {
            args[0] = _particleMesh.GetIndexCount(0);
            // The instance count includes static particles, so collider particles are drawn along
            // with the fluid.
            args[1] = (uint)(_currFluidParticles + _staticParticles);
            args[2] = _particleMesh.GetIndexStart(0);
            args[3] = _particleMesh.GetBaseVertex(0);
        }
        else
        {
            args[0] = args[1] = args[2] = args[3] = 0;
        }
        _argsBuffer.SetData(args);
        _particleBuffer.SetData(_particles);
        _material.SetBuffer("_particles", _particleBuffer);
    }

    private JobHandle UpdateVel(JobHandle dep)
    {
        // maxVel is _maxVelocityMult particle radii per minimum time step: radius 0.1, multiplier
        // 5 and minimum step 0.01 give 50.
        UpdateVelocity UVJob = new UpdateVelocity
        {
            particles = _particles,
            acceleration = _acceleration,
            deltaTime = _TimeStep * _TimeStepMult,
            gravityAcc = -new float3(0.0f, _gravity, 0.0f),
            maxVelocity = _maxVelocity,
            maxVel = _particleRadius * _maxVelocityMult / _minTimeStep,
            staticParticlesOffset = _staticParticles
        };
        // Reset to float.MinValue before each velocity pass, so the stored maximum covers only the
        // current step.
        _maxVelocity[0] = float.MinValue;
        return UVJob.Schedule(_currFluidParticles, 1, dep);
    }

    private JobHandle ResolveBoundsCollision(JobHandle dep)
    {
        ComputeBounds();
        ResolveBoundsCollision bcJob = new ResolveBoundsCollision
        {
            particles = _particles,
            SimBounds = _simBounds,
            particleRadius = _particleRadius,
            dumpingFactor = _dumpingFactor,
            deltaTime = _TimeStep * _TimeStepMult,
            staticParticlesOffset = _staticParticles
        };
        return bcJob.Schedule(_currFluidParticles, 1, dep);
    }

    private unsafe JobHandle UpdateHashTable(JobHandle dep)
    {
        // Rehashes at most once per step; a second call in the same step returns an empty handle
        // and keeps the current table.
        if (_hash.lastUpdate == step)
        {
            return new JobHandle();
        }

        _hash.lastUpdate = step;
        // cellStart first serves as a per-cell counter, so it is zeroed before counting.
        UnsafeUtility.MemClear(_hash.cellStart.GetUnsafePtr(), _hash.cellStart.Length * sizeof(int));

        CountCellSizes cSizesJob = new CountCellSizes
        {
            particles = _particles,
            cellStart = _hash.cellStart,
            spacing = _hash.spacing,
            tableSize = _hash.tableSize
        };
        // Static particles are hashed too, so neighbour searches also see colliders; the job is
        // completed because the prefix sum below runs on the main thread.
        JobHandle dh = cSizesJob.Schedule(_currFluidParticles + _staticParticles, 1, dep);
        dh.Complete();
        int nonEmptyCells = 0;
        int maxParticlesPerCell = int.MinValue;
        int minParticlesPerNonEmptyCell = int.MaxValue;
        int pastTotal = 0;
        float accumulated = 0;
        for (int i = 0; i < _hash.cellStart.Length; i++)
        {
            if (_hash.cellStart[i] > 0)
            {
                nonEmptyCells += 1;
                maxParticlesPerCell = math.max(_hash.cellStart[i], maxParticlesPerCell);
                minParticlesPerNonEmptyCell = math.min(_hash.cellStart[i], minParticlesPerNonEmptyCell);
                accumulated += _hash.cellStart[i];
            }
            // Inclusive prefix sum turning counts into running totals: counts 2, 0, 3 become 2, 2,
            // 5, so cellStart[i] is the number of particles in cells 0 to i.
            pastTotal += _hash.cellStart[i];
            _hash.cellStart[i] = pastTotal;
        }

        //  Used to see what the hash function is doing
        if (Input.GetKeyDown(KeyCode.P))
        {
            Debug.Log(
                $"Number of non-empty cells is {nonEmptyCells}\n" +
                $"Max number of particles is {maxParticlesPerCell}\n" +
                $"Min number of particles is {minParticlesPerNonEmptyCell}\n" +
                $"Average number of particles per cell is {accumulated / nonEmptyCells}"
            );
        }

        ParticlesSort sortJob = new ParticlesSort
        {
            particles = _particles,
            cellStart = _hash.cellStart,
            cellEntries = _hash.cellEntries,
            spacing = _hash.spacing,
            tableSize = _hash.tableSize
        };
        // No dependency is passed because the counting job that depended on dep has already
        // completed.
        return sortJob.Schedule(_currFluidParticles + _staticParticles, 1, new JobHandle());
    }

    private JobHandle ComputeAcc(JobHandle dep)
    {
        ComputeAcceleration accJob = new ComputeAcceleration
        {
            particles = _particles,
            densities = _densities,
            cellStart = _hash.cellStart,
            cellEntries = _hash.cellEntries,
            spacing = _hash.spacing,
            tableSize = _hash.tableSize,
            smoothingRadius = _smoothingRadius,
            mass = _mass,
            restDensity = _targetDensity,
            stiffnessConst = _stiffnessConstant,
            viscosity = _viscosity,
            acceleration = _acceleration,
            staticParticlesOffset = _staticParticles
        };
        // Acceleration is computed for fluid particles only, reading neighbours from the shared
        // hash table.
        return accJob.Schedule(_currFluidParticles, 1, dep);
    }

    private JobHandle ComputeDens(JobHandle dep)
    {
        ComputeDensity densJob = new ComputeDensity
        {
            particles = _particles,
            cellStart = _hash.cellStart,
            cellEntries = _hash.cellEntries,
            spacing = _hash.spacing,
            tableSize = _hash.tableSize,
            smoothingRadius = _smoothingRadius,
            mass = _mass,
            densities = _densities,
            staticParticlesOffset = _staticParticles
        };
        // Density is computed for fluid particles only, reading neighbours, static ones included,
        // from the hash table.
        return densJob.Schedule(_currFluidParticles, 1, dep);
    }

    private JobHandle UpdatePos(JobHandle dep)
    {
        UpdatePosition updatePosition = new UpdatePosition
        {
            particles = _particles,
            deltaTime = _TimeStep * _TimeStepMult,
            staticParticlesOffset = _staticParticles
        };
        return updatePosition.Schedule(_currFluidParticles, 1, dep);
    }

    private void OnDestroy()
    {
        // Releases every native array and both GPU buffers created by Start and InitSim.
        _particles.Dispose();
        _densities.Dispose();
        _acceleration.Dispose();
        _maxVelocity.Dispose();
        _hash.cellStart.Dispose();
        _hash.cellEntries.Dispose();
        _argsBuffer.Release();
        _particleBuffer.Release();
    }

    private void OnGUI()
    {
        // The slider changes only _maxFluidParticles; capacity follows on the next reset with R.
        _maxFluidParticles = (int)GUI.HorizontalSlider(new Rect(25, 25, 200, 30), _maxFluidParticles, 100, 20000);
        GUI.Label(new Rect(250, 20, 150, 30), $"Max particles: {_maxFluidParticles}");
        GUI.Label(new Rect(25, 40, 200, 40), $"DeltaTime: {_deltaTimeMovingAverage50 * 1000}ms\nFPS: {1 / _deltaTimeMovingAverage50}");
    }
}
