/*
 * Produces a centred rectangular grid of fluid spawn positions in the local XY plane at z 0,
 * spaced spacingMult particle radii apart, plus one forward velocity per grid point. Both methods
 * add nothing and return false for a null list.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;

public class WaterfallSPHRectangleSpawner : WaterfallSPHSpawner
{
    [SerializeField]
    private uint2 spawnInAxis;
    [SerializeField]
    private float spacingMult;
    [SerializeField]
    private float initialSpeed;

    [SerializeField]
    private float debugRadius;

    public override bool GetPositions(List<Vector3> outPositions, float particleRadius)
    {
        if (outPositions == null)
        {
            return false;
        }
        Vector3 particlePosition;

        float spacing = spacingMult * particleRadius;
        // Half the distance between the outer particles, used to centre the grid. With 4 columns
        // and spacing 0.5, offset.x is 0.75 and x runs from -0.75 to 0.75.
        float2 offset = (spawnInAxis - 1) * spacing * 0.5f;
        particlePosition.z = 0;

        for (int x = 0; x < spawnInAxis.x; x++)
        {
            for (int y = 0; y < spawnInAxis.y; y++)
            {
                particlePosition.x = x * spacing - offset.x;
                particlePosition.y = y * spacing - offset.y;
                // Positions are appended, so earlier list contents stay; y varies fastest.
                outPositions.Add(particlePosition);
            }
        }
        return true;
    }

    public override bool GetVelocities(List<Vector3> outVelocities)
    {
        if (outVelocities == null)
        {
            return false;
        }

        Vector3 forward = Vector3.forward * initialSpeed;

        // Adds spawnInAxis.x * spawnInAxis.y velocities, one per grid point, so the list lines up
        // with GetPositions; all point along local +z, perpendicular to the grid.
        for (int i = 0; i < (spawnInAxis.x * spawnInAxis.y); i++)
        {
            outVelocities.Add(forward);
        }

        return true;
    }

    private void OnDrawGizmos()
    {
        Matrix4x4 mat = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        float spacing = spacingMult * debugRadius;
        // The gizmo uses debugRadius in place of a particle radius and sizes the rectangle as
        // count times spacing, half a spacing wider than the outer particles on each side.
        float2 offset = spawnInAxis * spacing;
        Gizmos.color = Color.red;
        Gizmos.DrawCube(Vector3.zero, new Vector3(offset.x,offset.y,0.1f));
        Gizmos.DrawLine(Vector3.zero, Vector3.forward * initialSpeed);
        Gizmos.matrix = mat;
    }
}
