// Stand-in for the Wire Builder package: the connector registry that the in-src WireConnector
// joins, with the wire types it names; no wire meshes are built here.
using System.Collections.Generic;
using UnityEngine;

namespace WireBuilder
{
    public class Wire : MonoBehaviour
    {
    }

    public class WireType : ScriptableObject
    {
    }

    public class WireConnectorGroup : MonoBehaviour
    {
    }

    public static class WireManager
    {
        public static readonly List<MonoBehaviour> Connectors = new List<MonoBehaviour>();

        public static void AddConnector(MonoBehaviour connector)
        {
            if (!Connectors.Contains(connector))
                Connectors.Add(connector);
        }

        public static void RemoveConnector(MonoBehaviour connector)
        {
            Connectors.Remove(connector);
        }
    }
}
