/*
 * Plain X, Y, Z float triple used for vectors in JSON.
 */
namespace EnhancedPrefabLoader.Shared.Models;

public struct Vector3Data
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
}
