/*
 * Marks a rectangle, offset from this object's position, whose fog-of-war cells get a
 * hidden-by-wall value. Value gives the flag to apply, and Coordinates walks the rectangle from
 * the snapped cell centre in patch-sized steps, yielding linear cell indices. The editor gizmo
 * draws the same rectangle in red.
 */
using System.Collections.Generic;
using UnityEngine;

public class FogOfWarHiddenByWallArea : MonoBehaviour
{
    [SerializeField]
    private float xMin;
    [SerializeField]
    private float xMax;
    [SerializeField]
    private float zMin;
    [SerializeField]
    private float zMax;

    // Area doesn't have walls, just props.
    [SerializeField]
    private bool Props;

    // Remove all hidden by wall flags.
    [SerializeField]
    private bool Remove;

    public float Value
    {
        get
        {
            // Remove wins over Props, so an area with both set yields 0.
            if (Remove)
            {
                return 0.0f;
            }

            return Props ? 0.5f : 1.0f;
        }
    }

    public IEnumerable<int> Coordinates
    {
        get
        {
            float cellSize = FogOfWar.GetPatchScale;

            // Get world position with y = 0.
            var position = VectorExtensions.ToCellCenterZeroHeight(transform.position);

            float xStart = xMin + position.x;
            float xEnd = xMax + position.x;
            float zStart = zMin + position.z;
            float zEnd = zMax + position.z;
            // Both bounds are inclusive: with xMin -1, xMax 1 and cell size 1, x visits three
            // columns.
            for (float x = xStart; x <= xEnd; x += cellSize)
            {
                for (float z = zStart; z <= zEnd; z += cellSize)
                {
                    int coordinate = FogOfWar.GetLinearCoordinate(new Vector3(x, 0.0f, z));
                    // Sample points outside the map are dropped rather than yielded.
                    if (coordinate < 0 || coordinate >= FogOfWar.HiddenByPropMapData.Length)
                    {
                        continue;
                    }

                    yield return coordinate;
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        var color = Gizmos.color;
        Gizmos.color = Color.red;

        var position = transform.position;
        float xStart = xMin + position.x;
        float xEnd = xMax + position.x;
        float zStart = zMin + position.z;
        float zEnd = zMax + position.z;
        // The gizmo is centred from the unsnapped position.
        Gizmos.DrawCube(new Vector3(xStart + xEnd, 0.0f, zStart + zEnd) / 2.0f, new Vector3(xMax - xMin, 0.2f, zMax - zMin));

        Gizmos.color = color;
    }
}
