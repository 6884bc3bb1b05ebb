/*
 * In Awake, gives the sibling StudioEventEmitter the EventReference returned by
 * CampaignDependentReference.GetValue(), then calls Lookup so the emitter refreshes its cached
 * event description. The emitter is fetched lazily and cached.
 */
using FMODUnity;
using UnityEngine;

[RequireComponent(typeof(StudioEventEmitter))]
public class CampaignStudioEventEmitter : MonoBehaviour
{
    public CampaignDependentReference<EventReference> CampaignDependentReference;

    private StudioEventEmitter _eventEmitter;
    private StudioEventEmitter EventEmitter
    {
        get
        {
            if (_eventEmitter == null)
            {
                _eventEmitter = GetComponent<StudioEventEmitter>();
            }

            return _eventEmitter;
        }
    }

    private void Awake()
    {
        EventEmitter.EventReference = CampaignDependentReference.GetValue();
        EventEmitter.Lookup();
    }
}
