/*
 * Swaps the event an FMOD StudioEventEmitter plays. A valid current instance is first stopped with
 * fade-out and released. The handle is then cleared, and the new reference is assigned and looked
 * up.
 */
using System.Linq;
using PixelCrushers.QuestMachine;
using UnityEngine;
using Random = UnityEngine.Random;

public static class FMODPluginExtensions
{ 
    public static void ChangeEvent(this FMODUnity.StudioEventEmitter emitter, FMODUnity.EventReference eventReference)
    {
        if(emitter.EventInstance.isValid())
        {
            emitter.EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            emitter.EventInstance.release();
        }
        
        emitter.EventInstance.clearHandle();
        emitter.EventReference = eventReference;
        emitter.Lookup();
    }
}
