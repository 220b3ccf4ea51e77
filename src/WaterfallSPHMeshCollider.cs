/*
 * Supplies static collider positions by copying the assigned mesh's vertices into the given list,
 * doing nothing if either is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterfallSPHMeshCollider : WaterfallSPHCollider
{
    [SerializeField]
    private Mesh _positionMesh;

    public override void GetPositions(List<Vector3> outPos)
    {
        if (outPos == null || !_positionMesh)
        {
            return;
        }
        _positionMesh.GetVertices(outPos);
    }
}
