// Stand-in for the game's input library (InControl): the active device and whether a controller
// button or its command button was released this frame. No controller is attached here, so the
// active device is the empty one and nothing is ever released.
namespace InControl
{
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice();

        public bool AnyButtonWasReleased { get { return false; } }
        public bool CommandWasReleased { get { return false; } }
    }

    public static class InputManager
    {
        public static InputDevice ActiveDevice { get { return InputDevice.Null; } }
    }
}
