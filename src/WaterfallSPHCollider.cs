using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A source of colliding static particles for the waterfall simulation.
/// </summary>
public abstract class WaterfallSPHCollider : MonoBehaviour
{
    /// <summary>
    /// Calculates and outputs all positions of colliding particles in the local space
    /// of this <see cref="WaterfallSPHCollider"/> component into the given list.
    /// May not execute if <paramref name="outPos"/> is null.
    /// </summary>
    /// <param name="outPos">The list the positions will be outputted to. Will be omitted when null.</param>
    public abstract void GetPositions(List<Vector3> outPos);
}
