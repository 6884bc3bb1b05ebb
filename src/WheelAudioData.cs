/// <summary>
/// Per-wheel state kept between frames for the vehicle's wheel sounds.
/// </summary>
public class WheelAudioData
{
    public float lastDownforce;
    public float lastWheelBumpTime;
}
