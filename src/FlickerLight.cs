/*
 * Makes a light flicker by moving it around its starting local position and varying its range and
 * intensity. A coroutine picks new random targets every delay seconds, and Update eases toward
 * them each frame. OnDisable stops the coroutine and restores the start position captured in
 * OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlickerLight : MonoBehaviour
{
    public Light light;
    [Space]
    public float positionOffset = 0.1f;
    public float rangeOffset = 1f;
    public float minIntensity = 1f;
    public float maxIntensity = 1.5f;
    [Space]
    public float delay = 0.5f;
    public float speed = 1f;

    public float baseRange;
    public float baseIntensity;
    public float targetIntensity;
    public float targetRange;

    Vector3 origin;
    Vector3 targetPosition;
    Vector3 curPos;

    void OnValidate()
    {
        if (!light)
        {
            light = GetComponent<Light>();
        }
    }

    void OnEnable()
    {
        origin = transform.localPosition;
        StartCoroutine(MoveRoutine());

    }
    void OnDisable()
    {
        StopAllCoroutines();
        transform.localPosition = origin;
    }

    IEnumerator MoveRoutine()
    {
        RandomizeValues();
        yield return new WaitForSeconds(delay);
        // Each run starts a fresh copy of itself after the wait and then ends, so targets keep
        // changing until the coroutines are stopped.
        StartCoroutine(MoveRoutine());
    }

    void RandomizeValues()
    {
        // The new position lies exactly positionOffset from origin; range varies around baseRange,
        // so 5 with a rangeOffset of 1 gives 4 to 6.
        targetPosition = origin + Random.onUnitSphere * positionOffset;
        targetIntensity = Random.Range(minIntensity, maxIntensity);
        targetRange = baseRange + Random.Range(-rangeOffset, rangeOffset);
    }

    void Update()
    {
        curPos = Vector3.Slerp(transform.localPosition, targetPosition, Time.deltaTime * speed);
        transform.localPosition = curPos;

        // Lerps from the current values with a small per-frame factor, so range and intensity ease
        // toward their targets; at 60 fps and speed 1 the factor is about 0.017.
        light.range = Mathf.Lerp(light.range, targetRange, Time.deltaTime * speed);
        light.intensity = Mathf.Lerp(light.intensity, targetIntensity, Time.deltaTime * speed);

    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.TransformPoint(targetPosition), 0.05f);
    }
}
