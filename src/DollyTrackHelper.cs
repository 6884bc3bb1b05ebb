/*
 * Drives a Cinemachine dolly cart's speed from an AnimationCurve sampled at normalized elapsed
 * time; enabling resets position, speed and timer.
 */
using Cinemachine;
using UnityEngine;

public class DollyTrackHelper : MonoBehaviour
{
    public float Duration = 28.43f;

    CinemachineDollyCart _dollyCart;

    public AnimationCurve Curve;
    CinemachineDollyCart DollyCart
    {
        get
        {
            if (_dollyCart == null)
            {
                _dollyCart = this.GetComponent<CinemachineDollyCart>();
            }

            return _dollyCart;
        }
    }

    private void OnEnable()
    {
        ResetPosition();
    }

    float currentTime;
    public void Update()
    {
        SetPositionOverTime();
    }

    public void SetPositionOverTime()
    {
        // Time stops accumulating once it reaches Duration, so the cart holds the speed at or just
        // past the curve's end; after 14.2 of 28.43 seconds the curve is sampled near 0.5.
        if (currentTime < Duration)
        {
            currentTime += Time.deltaTime;
        }

        DollyCart.m_Speed = Curve.Evaluate(currentTime / Duration);
    }

    public void ResetPosition()
    {
        DollyCart.m_Position = 0;
        DollyCart.m_Speed = 0;
        currentTime = 0;
    }
}
