// Plays Unity's part for the waterfall scene: builds its objects, fills their serialized fields,
// runs the frame loop and presses the keys, then prints what would be drawn, shown and logged.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Object = UnityEngine.Object;

var cameraObject = new GameObject("Camera");
cameraObject.AddComponent<Camera>();
// AddComponent only queues a behaviour, and its Awake and Start run on the first Engine.Frame.
// Every field set below is therefore in place before either message is sent.
cameraObject.AddComponent<FlyingCamera>();
cameraObject.transform.position = new Vector3(0, 2, -8);

var volumeMin = new GameObject("VolumeMin").transform;
var volumeMax = new GameObject("VolumeMax").transform;
volumeMin.position = new Vector3(-1.5f, 0, -1.5f);
volumeMax.position = new Vector3(1.5f, 4, 1.5f);
var spawnPoint = new GameObject("SpawnPoint").transform;
spawnPoint.position = new Vector3(0, 3, 0);
// With the stub's Rotate, forward first turns about world up from (0, 0, 1) to about (0.50, 0,
// 0.87). It then turns about the new right axis (0.87, 0, -0.50) to about (0.17, -0.94, 0.30), so
// the spawn point faces mostly down.
spawnPoint.Rotate(Vector3.up, 30, Space.World);
spawnPoint.Rotate(spawnPoint.right, 70, Space.World);

// The obstacle: a flat 16 x 16 grid of points, 0.1 apart, 1.5 below the spawn point.
var obstacleMesh = new Mesh { vertices = Enumerable.Range(0, 256).Select(i => new Vector3(i % 16 * 0.1f - 0.75f, 0, i / 16 * 0.1f - 0.75f)).ToArray() };
var obstacle = new GameObject("Obstacle");
obstacle.transform.position = new Vector3(0, 1.5f, 0);
var staticCollider = obstacle.AddComponent<SPHStaticCollider>();
// SetField finds the field by this exact name and throws ArgumentException unless the field is
// public or marked [SerializeField]. The string must therefore be spelled as the field is.
Engine.SetField(staticCollider, "_particlePostions", obstacleMesh);

var material = new Material { name = "Particles (blank placeholder)" };
var simulation = new GameObject("Waterfall");
var waterfall = simulation.AddComponent<SPHWaterfall>();
// The particle mesh holds two triangles over four vertices, so the stub Mesh reports one submesh
// with an index count of 6.
foreach (var (field, value) in new (string, object)[] {
    ("_volumeMin", volumeMin), ("_volumeMax", volumeMax), ("_spawnPoint", spawnPoint), ("_staticColliders", new[] { staticCollider }),
    ("_particleMesh", new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 2, 3, 0 } }), ("_material", material),
    ("_maxFluidParticles", 600), ("_spawnInAxis", new int3(4, 4, 4)), ("_spawnCooldown", 0.2f), ("_initialSpeed", 1f),
    ("_particleRadius", 0.1f), ("_smoothingRadiusMult", 4f), ("_spawnSpacingMult", 2f), ("_mass", 8f), ("_targetDensity", 1000f),
    ("_stiffnessConstant", 200f), ("_viscosity", 1f), ("_gravity", 9.81f), ("_minTimeStep", 0.002f), ("_CFLConstant", 0.4f),
    ("_particleCol", (Color32)Color.blue), ("_neighbourCol", (Color32)Color.green), ("_othersCol", (Color32)Color.white),
    ("_maxVelocityDisplay", 3f), ("_maxDensityDisplay", 300f) })
    Engine.SetField(waterfall, field, value);

var rectangleSpawner = new GameObject("RectangleSpawner").AddComponent<WaterfallSPHRectangleSpawner>();
rectangleSpawner.transform.position = new Vector3(0, 3.5f, 0);
foreach (var (field, value) in new (string, object)[] { ("spawnInAxis", new uint2(4, 3)), ("spacingMult", 2f), ("initialSpeed", 3f), ("debugRadius", 0.25f) })
    Engine.SetField(rectangleSpawner, field, value);
var meshCollider = new GameObject("MeshCollider").AddComponent<WaterfallSPHMeshCollider>();
Engine.SetField(meshCollider, "_positionMesh", obstacleMesh);

// Reads the five arguments of the last indirect draw. By Unity's layout, slot 0 is the index count
// per instance and slot 1 is the instance count.
uint[] Args() { var args = new uint[5]; Graphics.drawnArgs.GetData(args); return args; }
ComputeBuffer ParticleBuffer() => (ComputeBuffer)material.values["_particles"];
// Reads the whole particle buffer, drops as many leading entries as the obstacle has vertices
// (256) and keeps the rest up to the drawn instance count. The slice throws if that count is below
// 256 or above the buffer's length.
SPHUtility.Particle[] Fluid()
{
    var particles = new SPHUtility.Particle[ParticleBuffer().count];
    ParticleBuffer().GetData(particles);
    return particles[obstacleMesh.vertexCount..(int)Args()[1]];
}
// Each Engine.Frame advances time by 0.02 s, the same as the fixed step, so 50 frames make 1 s and
// 100 make 2 s.
void Frames(int count) { for (int i = 0; i < count; i++) Engine.Frame(); }
void PrintFluid(string when)
{
    var fluid = Fluid();
    var args = Args();
    // Aggregate and Average throw on an empty sequence, so this may only run once at least one
    // fluid particle is drawn.
    Vector3 min = fluid.Select(p => (Vector3)p.position).Aggregate((a, b) => math.min(a, b));
    Vector3 max = fluid.Select(p => (Vector3)p.position).Aggregate((a, b) => math.max(a, b));
    // The last count takes particles above y = 1.5 and within 0.8 of the centre in x and z,
    // slightly wider than the obstacle grid's 0.75 half width.
    Console.WriteLine($"{when}: drawn {args[1]} instances of {args[0]} indices, {obstacleMesh.vertexCount} static, {fluid.Length} fluid, " +
        $"fluid from {min} to {max}, mean speed {fluid.Average(p => math.length(p.velocity)):F2}, " +
        $"{fluid.Count(p => p.position.y > 1.5f && math.abs(p.position.x) < 0.8f && math.abs(p.position.z) < 0.8f)} above the obstacle, _Size {material.values["_Size"]}");
}

Console.WriteLine("1. Holding the left mouse button for 1 s, then releasing it for 2 s");
// Press marks the key both held and down. The next frame clears down at its end, so GetKeyDown
// sees the press once, while GetMouseButton(0) stays true until Release.
Input.Press(KeyCode.Mouse0);
Frames(50);
PrintFluid("after 1 s");
Input.Release(KeyCode.Mouse0);
Frames(100);
PrintFluid("after 3 s");

Console.WriteLine("2. Display modes");
foreach (var key in new[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5 })
{
    Input.Press(key);
    Frames(1);
    Input.Release(key);
    Console.WriteLine($"{key}: {string.Join(" ", Fluid().Take(4).Select(p => p.color))}");
}

Console.WriteLine("3. P: hash statistics");
Input.Press(KeyCode.P);
Frames(1);
Input.Release(KeyCode.P);
Console.WriteLine($"log: {Debug.messages.Last().Replace('\n', ';')}");

Console.WriteLine("4. Slider dragged to 300, then R");
// The stub's HorizontalSlider hands this value, clamped to its range, to the next call and then
// drops it. That is why one frame runs before R is pressed.
GUI.dragTo = 300;
Frames(1);
Input.Press(KeyCode.R);
Frames(1);
Input.Release(KeyCode.R);
Console.WriteLine($"labels: {string.Join(" | ", GUI.labels).Replace('\n', ' ')}; particle buffer {ParticleBuffer().count}, drawn {Args()[1]}");

Console.WriteLine("5. Flying the camera forward, right and up, then turning it with the middle mouse button");
var cameraTransform = cameraObject.transform;
Input.SetAxis("Forward", 1);
Input.SetAxis("Side", 1);
Input.SetAxis("Up", 1);
Frames(10);
Input.SetAxis("Forward", 0);
Input.SetAxis("Side", 0);
Input.SetAxis("Up", 0);
Console.WriteLine($"moved to {cameraTransform.position}");
Input.Press(KeyCode.Mouse2);
Input.SetAxis("Mouse X", 0.5f);
Input.SetAxis("Mouse Y", -0.5f);
Frames(20);
Input.Release(KeyCode.Mouse2);
// In the stub, eulerAngles lie in [0, 360) and pitch x grows when looking down, so a pitch upward
// shows as a value just below 360.
Console.WriteLine($"turned to yaw {cameraTransform.eulerAngles.y:F1}, pitch {cameraTransform.eulerAngles.x:F1}, facing {cameraTransform.forward}");

Console.WriteLine("6. Gizmos");
Engine.DrawGizmos();
foreach (var gizmo in Gizmos.records)
    Console.WriteLine($"{gizmo.shape} {gizmo.a} {gizmo.b} {(Color32)gizmo.color}");

Console.WriteLine("The rectangle spawner and the mesh collider, called as their caller would");
var positions = new List<Vector3>();
var velocities = new List<Vector3>();
Console.WriteLine($"GetPositions: {rectangleSpawner.GetPositions(positions, 0.25f)}, {string.Join(" ", positions)}");
Console.WriteLine($"GetVelocities: {rectangleSpawner.GetVelocities(velocities)}, {velocities.Count} times {velocities[0]}");
meshCollider.GetPositions(positions);
Console.WriteLine($"mesh collider positions: {positions.Count}, first {positions[0]}");

Console.WriteLine("7. Destroying the objects");
var particleBuffer = ParticleBuffer();
// The stub's Destroy sends OnDestroy only to behaviours that have already woken. All of these
// have, since frames ran after they were added.
foreach (var gameObject in new[] { cameraObject, simulation, obstacle, rectangleSpawner.gameObject, meshCollider.gameObject })
    Object.Destroy(gameObject);
Console.WriteLine($"particle buffer valid: {particleBuffer.IsValid()}, args buffer valid: {Graphics.drawnArgs.IsValid()}");
