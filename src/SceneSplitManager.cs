/*
 * Marks a scene: on Start it reparents every other root object of its own scene under itself. It
 * stores the scene's id, name, category, bounds and radius, and draws the bounds as translucent
 * gizmos when selected.
 */
using UnityEngine;


public class SceneSplitManager : MonoBehaviour
{
   SceneCollection sceneCollection;

   public string id;
   public string sceneName;
   public string sceneCategory;
   [HideInInspector]
   public Vector3 size = new Vector3(10, 10, 10);
   public Color color;
   public Vector3 position;
   public Bounds bounds;
   public float radius;

   public int cullingSphereIndex = -1;

   void Start()
   {
      GameObject[] sceneRoot = gameObject.scene.GetRootGameObjects();
      // The manager's own object is skipped so it is not parented to itself; setting parent keeps
      // each child's world position.
      foreach (GameObject go in sceneRoot)
      {
         if (go != gameObject)
         {
            go.transform.parent = transform;
         }
      }
   }

   /// <summary>
   /// Builds one min/max box over every terrain and mesh renderer in the array. A terrain spans its
   /// position to position plus terrainData.size. An object that has a Terrain is never read as a
   /// MeshRenderer. If nothing matches, min and max stay at their infinite starting values.
   /// </summary>
   Bounds CalculateBounds(ref Bounds bounds, Transform[] renderers)
   {
      Vector3 scenePosMinusOne = Vector3.one * float.PositiveInfinity;
      Vector3 scenePosPlusOne = (Vector3.one * float.NegativeInfinity);

      Vector3 scenePosMinus = Vector3.zero;
      Vector3 scenePosPlus = Vector3.zero;

      foreach (Transform renderer in renderers)
      {
         if(renderer != null)
         {
            Terrain terrain = renderer.GetComponent<Terrain>();
            MeshRenderer mRenderer = terrain ? null : renderer.GetComponent<MeshRenderer>();

            if (terrain)
            {
               scenePosMinus = terrain.GetPosition();
               scenePosPlus = terrain.GetPosition() + terrain.terrainData.size;

               scenePosMinusOne = Vector3.Min(scenePosMinusOne, scenePosMinus);
               scenePosPlusOne.x = Mathf.Max(scenePosPlusOne.x, scenePosPlus.x);
               scenePosPlusOne.y = Mathf.Max(scenePosPlusOne.y, scenePosPlus.y);
               scenePosPlusOne.z = Mathf.Max(scenePosPlusOne.z, scenePosPlus.z);
            }

            if (mRenderer)
            {
               scenePosMinus = mRenderer.bounds.min;
               scenePosPlus = mRenderer.bounds.max;

               scenePosMinusOne = Vector3.Min(scenePosMinusOne, scenePosMinus);
               scenePosPlusOne = Vector3.Max(scenePosPlusOne, scenePosPlus);
            }
         }
      }
      bounds.SetMinMax(scenePosMinusOne, scenePosPlusOne);

      // Flat scenes get a height of at least 2: a box 0.2 high centred at y=5 grows to cover y=4
      // to y=6.
      if (bounds.size.y < 2)
      {
         bounds.Encapsulate(new Vector3(bounds.center.x, bounds.center.y + 1f, bounds.center.z));
         bounds.Encapsulate(new Vector3(bounds.center.x, bounds.center.y - 1f, bounds.center.z));
      }
      bounds.center = Vector3.Lerp(bounds.min, bounds.max, 0.5f);
      return bounds;
   }

   /// <summary>
   /// The radius is the largest size: bounds (30, 4, 50) give 50. The height comes from the bounds
   /// field, while x and z come from the argument.
   /// </summary>
   void CalculateRadius(Bounds b)
   {
      radius = Mathf.Max(bounds.size.y, Mathf.Max(b.size.x, b.size.z));
   }

   private void OnDrawGizmosSelected()
   {
      // Draws a wire outline at alpha 0.25 and a fainter filled box at 0.1, both in this scene's
      // colour.
      Gizmos.color = new Color(color.r, color.g, color.b, 0.25f);
      Gizmos.DrawWireCube(bounds.center, bounds.size);

      Gizmos.color = new Color(color.r, color.g, color.b, 0.1f);
      Gizmos.DrawCube(bounds.center, bounds.size);
   }
}
