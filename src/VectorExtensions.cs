using UnityEngine;

public static class VectorExtensions
{
    /// <summary>
    /// The centre of the fog cell holding the point, at height 0.
    /// </summary>
    public static Vector3 ToCellCenterZeroHeight(this Vector3 position)
    {
        float cellSize = FogOfWar.GetPatchScale;
        return new Vector3(
            ((float)System.Math.Floor(position.x / cellSize) + 0.5f) * cellSize,
            0.0f,
            ((float)System.Math.Floor(position.z / cellSize) + 0.5f) * cellSize);
    }
}
