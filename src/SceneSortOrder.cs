/*
 * Holds a fixed list of scene names that sets a sort order.
 */
using System.Collections.Generic;
public static class SceneSortOrder
{
   /// <summary>
   /// Public static and mutable; the same 22 names, in the same order, as SceneList's defaults.
   /// </summary>
   public static List<string> sceneOrder = new List<string>()
   {
      "WorldMain",
      "Audio",
      "MainStreet",
      "PostOffice",
      "VideoRentalStore",
      "GeneralStore",
      "Residentials",
      "WalnutDrive",
      "GasStation",
      "BearCreek",
      "LakeviewBlvd",
      "Motel",
      "Diner",
      "Farm",
      "Campground",
      "Forest",
      "Road",
      "Terrain",
      "Cabins",
      "Lighting",
      "GhostBlasterGame",
      "AI"
   };
}
