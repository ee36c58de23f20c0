/*
 * An empty sealed subclass of BaseGroundDetection, marked obsolete, that adds no members of its
 * own.
 */
using System;
using UnityEngine;

namespace Reptile
{
    [Obsolete("This has been replaced for the more feature-rich GroundDetection component. Please feel free to remove this class as this will be removed in next update.")]
    public sealed class SphereGroundDetection : BaseGroundDetection
    {
    }
}
