/*
 * Holds an Inspector-set table pairing mail types with prefabs, and on enable warms the object
 * pool with one instance per entry so later spawns can reuse it.
 */
using ObjectPooling;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PackagePoolManager : MonoBehaviour
{
    [Serializable]
    public class MailPrefabItem
    {
        public Mail.MailType MailType;
        public GameObject Prefab;

        public MailPrefabItem(Mail.MailType mailType, GameObject prefab)
        {
            MailType = mailType;
            Prefab = prefab;
        }
    }

    /// <summary>
    /// Lookups take the first entry whose MailType matches, so a later duplicate type is never
    /// chosen.
    /// </summary>
    public List<MailPrefabItem> MailPrefabsList;

    void OnEnable()
    {
        foreach (MailPrefabItem item in MailPrefabsList)
        {
            ObjectPoolManager.StaticWarmPool(item.Prefab, 1);
        }
    }
}
