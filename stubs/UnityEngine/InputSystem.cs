// Stand-in for the Unity Input System package (UnityEngine.InputSystem) (the engine can't be had here):
// controls that read as at rest; no device sends input.
namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; protected set; } = "";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class AxisControl : InputControl<float>
    {
        public override float ReadValue() => 0f;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; } = new AxisControl();

        public AxisControl y { get; } = new AxisControl();

        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
    }

    public class StickControl : Vector2Control { }

    public class InputDevice : InputControl { }

    public class Gamepad : InputDevice
    {
        public StickControl rightStick { get; } = new StickControl();
    }
}
