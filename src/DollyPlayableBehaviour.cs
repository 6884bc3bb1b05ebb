/*
 * Moves a Cinemachine tracked-dolly camera and a dolly cart along a path during a timeline clip,
 * mapping clip progress to a normalized path position between start and end.
 */
using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;

public class DollyPlayableBehaviour : PlayableBehaviour
{
    CinemachineTrackedDolly dolly;
    public CinemachineDollyCart cart;

    public CinemachineVirtualCamera vcam;
    public CinemachinePathBase path;
    public float start;
    public float end = 1f;
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (vcam)
        {
            foreach (CinemachineComponentBase component in vcam.GetComponentPipeline())
            {
                // Matches the exact type only; if several match, the last one in the pipeline
                // wins. With no match, only the cart moves.
                if (component.GetType() == typeof(CinemachineTrackedDolly))
                {
                    dolly = component as CinemachineTrackedDolly;
                }
            }
        }
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
        float weight = (float)playable.GetTime() / (float)playable.GetDuration();
        if (vcam && dolly && path)
        {
            dolly.m_PositionUnits = CinemachinePathBase.PositionUnits.Normalized;
            dolly.m_Path = path;
            // The camera goes through the curve, while the cart below uses the raw weight. At 1.5
            // s of a 3 s clip, weight is 0.5; with start 0.2 and end 0.8 on the linear default
            // curve, the position is 0.5.
            dolly.m_PathPosition = Mathf.Lerp(start, end, curve.Evaluate(weight));
        }
        if (cart && path)
        {
            cart.m_PositionUnits = CinemachinePathBase.PositionUnits.Normalized;
            cart.m_Path = path;
            cart.m_Position = Mathf.Lerp(start, end, weight);
        }
    }
}
