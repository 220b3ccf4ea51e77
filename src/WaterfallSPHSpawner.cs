using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A source of fluid particles for the SPH simulation.
/// </summary>
public abstract class WaterfallSPHSpawner : MonoBehaviour
{
    /// <summary>
    /// Calculates and outputs all of this <see cref="WaterfallSPHSpawner"/>'s emitted fluid particles' positions
    /// in it's local space into a list given. The emitted particles have the given radius.
    /// </summary>
    /// <param name="outPositions">The list the calculated positions will be outputted to. May be null</param>
    /// <param name="particleRadius">The radius of the emitted particles.</param>
    /// <returns><c>true</c> if <paramref name="outPositions"/> is not <c>null</c>, <c>false</c> otherwise</returns>
    public abstract bool GetPositions(List<Vector3> outPositions, float particleRadius);

    /// <summary>
    /// Calculates and outputs all of this <see cref="WaterfallSPHSpawner"/>'s emitted fluid particles' initial velocities
    /// in it's local space into a list given.
    /// </summary>
    /// <param name="outVelocities">The list the calculated velocities will be outputted to. May be null</param>
    /// <returns><c>true</c> if <paramref name="outVelocities"/> is not <c>null</c>, <c>false</c> otherwise</returns>
    public abstract bool GetVelocities(List<Vector3> outVelocities);


}
