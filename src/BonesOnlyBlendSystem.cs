/*
 * A BlendSystem that sets isReady whenever OnVariableChanged is called, with no other setup.
 */
using UnityEngine;
using IxlaVio.Lipsync;

public class BonesOnlyBlendSystem : BlendSystem
{
    public override void OnVariableChanged()
    {
        isReady = true;
    }
}
