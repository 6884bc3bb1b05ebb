/*
 * Defines a ScriptableObject asset that lists, for each campaign, named scenes paired with
 * Addressables asset references. A fresh list holds two entries, Classic and SeasonsGreetings.
 * Each entry starts with the same 22 scene names and no asset references, and the references are
 * meant to be assigned later, for example in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/AddressableSceneList", order = 1)]
public class AddressableSceneList : ScriptableObject
{
   /// <summary>
   /// Adds 10 pixels of space above the list in the Inspector.
   /// </summary>
   [Space(height: 10)]
   public List<SceneList> AdditionalScenesCollection = new List<SceneList>() { new SceneList(Campaign.Classic), new SceneList(Campaign.SeasonsGreetings) };

}


[System.Serializable]
public class SceneList
{
   public Campaign campaign;


   /// <summary>
   /// The default names and their order match SceneSortOrder.sceneOrder.
   /// </summary>
   public List<AddressableSceneIdentifier> AdditionalScenes = new List<AddressableSceneIdentifier>() 
   { 
      new AddressableSceneIdentifier("WorldMain"),
      new AddressableSceneIdentifier("Audio"),
      new AddressableSceneIdentifier("MainStreet"),
      new AddressableSceneIdentifier("PostOffice"),
      new AddressableSceneIdentifier("VideoRentalStore"),
      new AddressableSceneIdentifier("GeneralStore"),
      new AddressableSceneIdentifier("Residentials"),
      new AddressableSceneIdentifier("WalnutDrive"),
      new AddressableSceneIdentifier("GasStation"),
      new AddressableSceneIdentifier("BearCreek"),
      new AddressableSceneIdentifier("LakeviewBlvd"),
      new AddressableSceneIdentifier("Motel"),
      new AddressableSceneIdentifier("Diner"),
      new AddressableSceneIdentifier("Farm"),
      new AddressableSceneIdentifier("Campground"),
      new AddressableSceneIdentifier("Forest"),
      new AddressableSceneIdentifier("Road"),
      new AddressableSceneIdentifier("Terrain"),
      new AddressableSceneIdentifier("Cabins"),
      new AddressableSceneIdentifier("Lighting"),
      new AddressableSceneIdentifier("GhostBlasterGame"),
      new AddressableSceneIdentifier("AI"),
   };

   /// <summary>
   /// Only the campaign is set here, because the field initializer has already filled
   /// AdditionalScenes with the default scene names.
   /// </summary>
   public SceneList(Campaign dlc)
   {
      campaign = dlc;
   }

}

[System.Serializable]
public class AddressableSceneIdentifier
{
   public string sceneName;

   /// <summary>
   /// Addressables reference to the scene asset; null until one is assigned.
   /// </summary>
   public UnityEngine.AddressableAssets.AssetReference sceneAsset;


   public AddressableSceneIdentifier(string name, UnityEngine.AddressableAssets.AssetReference assetReference)
   {
      sceneName = name;
      sceneAsset = assetReference;
   }

   /// <summary>
   /// Used for the defaults: the name is known, but the scene asset is left null.
   /// </summary>
   public AddressableSceneIdentifier(string name)
   {
      sceneName = name;
      sceneAsset = null;
   }

}
