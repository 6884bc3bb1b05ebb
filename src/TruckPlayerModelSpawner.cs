/*
 * Picks the player model for the current campaign, using Meredith's for Classic and for any
 * unlisted campaign. It loads the model synchronously by blocking on WaitForCompletion and
 * instantiates it as a child.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class TruckPlayerModelSpawner : MonoBehaviour
{
    [SerializeField] private AssetReference MeredithModel;
    [SerializeField] private AssetReference ThomasModel;

    private void Awake()
    {
        var handle = GameManager.CurrentCampaign switch
        {
            Campaign.Classic => MeredithModel.LoadAssetAsync<GameObject>(),
            Campaign.SeasonsGreetings => ThomasModel.LoadAssetAsync<GameObject>(),
            _ => MeredithModel.LoadAssetAsync<GameObject>()
        };
        
        var result = handle.WaitForCompletion();
        Instantiate(result as GameObject, transform);
    }
}
