/*
 * Spins the object about its local Z axis each frame, at a speed blended between minSpeed and
 * maxSpeed by the current wind strength.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RotateByWindStrength : MonoBehaviour {
    public float minSpeed = 1f;
    public float maxSpeed = 10f;
    private float curSpeed;
    private void LateUpdate() {
        curSpeed = Mathf.Lerp(minSpeed, maxSpeed, WindController.CurrentStrength);
        transform.Rotate(Vector3.forward, Time.deltaTime * curSpeed % 360, Space.Self);
    }
}
