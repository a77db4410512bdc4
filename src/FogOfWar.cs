using System.Linq;
using UnityEngine;

/// <summary>
/// The fog map: a grid of square cells from the world origin along x (columns) and z (rows).
/// Areas such as FogOfWarHiddenByWallArea write into it.
/// </summary>
public class FogOfWar : MonoBehaviour
{
    [SerializeField]
    private float cellSize = 1.0f;
    [SerializeField]
    private int width;
    [SerializeField]
    private int height;

    private static FogOfWar instance;

    public static float GetPatchScale
    {
        get { return instance.cellSize; }
    }

    /// <summary>
    /// One entry per cell, row by row.
    /// </summary>
    public static float[] HiddenByPropMapData { get; private set; }

    private void Awake()
    {
        instance = this;
        HiddenByPropMapData = new float[width * height];
    }

    /// <summary>
    /// Writes each area's value into its cells once every component has woken. Removing areas
    /// go last, so they clear what walls and props wrote.
    /// </summary>
    private void Start()
    {
        var areas = FindObjectsOfType(typeof(FogOfWarHiddenByWallArea)).Cast<FogOfWarHiddenByWallArea>();
        foreach (var area in areas.OrderBy(a => a.Value == 0.0f))
        {
            foreach (int coordinate in area.Coordinates)
            {
                HiddenByPropMapData[coordinate] = area.Value;
            }
        }
    }

    /// <summary>
    /// Row-major index of the cell holding the position, or -1 outside the map.
    /// </summary>
    public static int GetLinearCoordinate(Vector3 position)
    {
        int x = (int)System.Math.Floor(position.x / GetPatchScale);
        int z = (int)System.Math.Floor(position.z / GetPatchScale);
        if (x < 0 || z < 0 || x >= instance.width || z >= instance.height)
        {
            return -1;
        }
        return z * instance.width + x;
    }
}
