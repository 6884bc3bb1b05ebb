using InControl;

/// <summary>
/// Whether an element shows for one kind of input device.
/// </summary>
public class DeviceState
{
    public BindingSourceType deviceType;
    public bool state;
    public LakeExtensions.ControllerType platform;
}
