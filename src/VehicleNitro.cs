/*
 * Pushes the rigidbody forward along its own axis, but only while its speed is below maxVelocity.
 * In Acceleration mode a held key adds acceleration on every physics step; in Impulse mode each
 * key press adds one velocity change.
 */
using UnityEngine;

// Vehicle nitro system example
public class VehicleNitro : MonoBehaviour
{
    public enum Mode
    {
        Acceleration,
        Impulse
    }

    public Mode mode;
    /// <summary>
    /// ForceMode.Acceleration and VelocityChange both ignore mass, so this is a rate per second
    /// squared in one mode and a direct speed change in the other.
    /// </summary>
    public float value = 10.0f;
    public float maxVelocity = 50.0f;
    public KeyCode key = KeyCode.N;

    private Rigidbody m_rigidbody;

    void OnEnable()
    {
        m_rigidbody = GetComponent<Rigidbody>();
    }

    void Update()
    {
        // Impulse reads the key-down edge in Update, because a single press is only reported for
        // one frame; Acceleration polls the held key in FixedUpdate.
        if (mode == Mode.Impulse && Input.GetKeyDown(key))
        {
            if (m_rigidbody.velocity.magnitude < maxVelocity)
            {
                m_rigidbody.AddRelativeForce(Vector3.forward * value, ForceMode.VelocityChange);
            }
        }
    }

    void FixedUpdate()
    {
        if (mode == Mode.Acceleration && Input.GetKey(key))
        {
            if (m_rigidbody.velocity.magnitude < maxVelocity)
            {
                m_rigidbody.AddRelativeForce(Vector3.forward * value, ForceMode.Acceleration);
            }
        }
    }
}
