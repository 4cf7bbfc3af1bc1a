/*
 * RGBA color as four floats; the struct default is all zeros.
 */
namespace EnhancedPrefabLoader.Shared.Models
{
    public struct ColorData
    {
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }
    }
}
