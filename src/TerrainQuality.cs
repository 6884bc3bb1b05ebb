/*
 * Sets the terrain's heightmap pixel error from the preset chosen by the profile's terrain
 * quality, at Start and on each quality-change event.
 */
using Lanmevia;
using UnityEngine;

[ExecuteInEditMode]
public class TerrainQuality : MonoBehaviour
{
    public Terrain terrain;

    void OnEnable(){
        GraphicsManager.OnChangeGraphicsQuality += SetQuality;
    }

    void OnValidate(){
        if(!terrain)
            terrain = GetComponent<Terrain>();
    }

    private void Start() {
        SetQuality();
    }

    private void OnDisable() {
        GraphicsManager.OnChangeGraphicsQuality -= SetQuality;
    }

    public void SetQuality(){
        
        if(!GraphicsManager.HasInstance)
            return;

        if(GraphicsManager.applicationIsQuitting)
            return;

        var profile = GraphicsManager.Instance.CurrentProfile;
        var preset = GraphicsManager.Instance.presets[(int)profile.terrainQuality];

        if(terrain){
            // A higher pixel error lets Unity draw coarser terrain. For example, terrainQuality
            // Medium reads presets[1] and uses its polycount, which defaults to 10.
            terrain.heightmapPixelError = preset.polycount;
        }
    }
}
