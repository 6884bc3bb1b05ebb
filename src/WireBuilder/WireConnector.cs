/*
 * Marks an attach point on a part where wires connect, holding its group, its attached wires and
 * the WireType used for new wires pulled from it. ExecuteInEditMode makes the connector register
 * with WireManager on enable and unregister on disable in the editor too.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WireBuilder
{
    /// <summary>
    /// Attached to attach nodes of connected parts, where wires can attach and pull out of
    /// </summary>
    [ExecuteInEditMode]
    [HelpURL("http://docs.example/unity/wire-builder/wb-docs/?section=components")]
    [AddComponentMenu("Wire Network/Connector")]
    public class WireConnector : MonoBehaviour
    {
        [Tooltip("The group the connector is attached part of")]
        public WireConnectorGroup group;

        [Tooltip("All the wires currently connected to the connector")]
        public List<Wire> wires = new List<Wire>();

        [Tooltip("Wires pulled out from this connector will be created using this type.")]
        public WireType wireType;

        public void OnEnable()
        {
            WireManager.AddConnector(this);
        }

        public void OnDisable()
        {
            WireManager.RemoveConnector(this);
        }

        private void OnDrawGizmosSelected ()
        {

        }
    }
}
