/*
 * Vector of three floats; each axis defaults to zero.
 */
namespace EnhancedPrefabLoader.Shared.Models
{
    public struct Vector3Data
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}
