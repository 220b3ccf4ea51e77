/*
 * Exposes a serialized mesh's vertices as static particle positions and their count, filling the
 * caller's list only when it is not null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SPHStaticCollider : MonoBehaviour
{
    [SerializeField] private Mesh _particlePostions;

    public void GetParticlePositions(List<Vector3> positions)
    {
        if (positions != null)
            _particlePostions.GetVertices(positions);
    }

    public int GetNumberOfParticles()
    {
        return _particlePostions.vertexCount;
    }
}
