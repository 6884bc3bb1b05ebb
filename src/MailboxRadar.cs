/*
 * Keeps a static list of world objects paired with UI icons and places each icon on a radar around
 * this object's transform every frame. Each icon's position follows its owner's distance and
 * bearing from the player. Objects are added with a copy of the supplied image and removed by
 * owner, which destroys their icons. The reference transform switches between the on-foot
 * character and the truck according to GameManager.playerIsOnFoot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lanmevia;

public class MailboxRadar : Singleton<MailboxRadar>
{
    public static List<RadarObject> radObjects = new List<RadarObject>();
    public Transform mailTruck;
    public Transform merideth;
    public Transform playerPos;
    public float mapScale;

    public static void RegisterMailBoxes(GameObject gameobject, Image img)
    {
        Image icon = Instantiate(img);
        radObjects.Add(new RadarObject {owner = gameobject, icon = icon});
    }

    public static void RemoveMailbox(GameObject gameobject)
    {
        // Kept entries are gathered into a new list, then the static list is cleared and refilled
        // in place, so every entry for this owner is dropped.
        List<RadarObject> modifiedRadarObjects = new List<RadarObject>();
        for (int i = 0; i < radObjects.Count; i++)
        {
            if ( radObjects[i].owner == gameobject)
            {
                Destroy( radObjects[i].icon );
            }
            else
            {
                modifiedRadarObjects.Add( radObjects[i] );
            }
        }

        radObjects.RemoveRange( 0, radObjects.Count );
        radObjects.AddRange( modifiedRadarObjects );
    }

    public void DrawRadarDots()
    {
        foreach (RadarObject ro in radObjects)
        {
            Vector3 radarPos = (ro.owner.transform.position - playerPos.position);
            float distToObject = Vector3.Distance(playerPos.position, ro.owner.transform.position) * mapScale;
            // Bearing in degrees, offset by the player's yaw. Example: an object 10 units straight
            // ahead (+z), with yaw 0 and mapScale 2, gives deltay -270, cos 0 and sin 1. The icon
            // then sits 20 units above the radar centre.
            float deltay = Mathf.Atan2(radarPos.x, radarPos.z) * Mathf.Rad2Deg - 270 - playerPos.eulerAngles.y;

            radarPos.x = (distToObject * Mathf.Cos(deltay * Mathf.Deg2Rad)) * -1;
            radarPos.z = (distToObject * Mathf.Sin(deltay * Mathf.Deg2Rad));

            ro.icon.transform.SetParent( this.transform );
            ro.icon.transform.position = new Vector3( radarPos.x, radarPos.z ) + this.transform.position;
        }
    }

    /// <summary>
    /// Dots are drawn before playerPos is switched, so each frame uses the transform chosen on the
    /// frame before.
    /// </summary>
    public void Update()
    {
        DrawRadarDots();

        if( Singleton<GameManager>.Instance.playerIsOnFoot )
        {
            this.playerPos = this.merideth;
        }
        else
        {
            this.playerPos = this.mailTruck;
        }
    }
}

public class RadarObject
{
    public GameObject owner { get; set; }
    public Image icon { get; set; }
}
