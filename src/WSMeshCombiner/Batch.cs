/*
 * A batch takes its layer, tag, material and shadow mode from the model passed to New. AddModel
 * then records further models, stamps each with the batch id and adds up their vertex counts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace WSMeshCombiner {
  public class Batch
  {
    public int id = -1;
    public string tag;
    public int layer;

    public Material material;
    public ShadowCastingMode shadowMode = ShadowCastingMode.On;
    public List<GameModel> models = new List<GameModel>();

    public Color visualizationColor = Color.clear;

    public int vertexCount = 0;
    public const int MAX_VERT_COUNT = 65534;

    static int nextID = 0;

    static int GenerateUniqueID()
    {
      // IDs are handed out in order and stay in 1000–9998.
      return 1000 + (nextID++ % 8999);
    }

    public static Batch New(GameModel m)
    {
      Batch bundle = new Batch
      {
        id = GenerateUniqueID(),
        layer = m.layer,
        tag = m.tag,
        material = m.material,
        shadowMode = m.shadowMode,
      };

      // The hue scales with the id: id 1000 gives 0.09 and id 9998 about 0.9, so consecutive
      // batches get slightly different colors.
      bundle.visualizationColor = Color.HSVToRGB(bundle.id * 0.00009F, 0.5F, 0.5F);

      return bundle;
    }

    public void AddModel(GameModel m)
    {
      // A model that is already in the list is logged and not counted twice.
      if (!models.Contains(m))
      {
        models.Add(m);
        m.batchID = id;
        vertexCount += m.mesh.vertexCount;
      }
      else
        Debug.LogError(m.name + " already batched in " + id);
    }
  }
}
