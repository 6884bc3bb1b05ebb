/*
 * Holds shared project settings as an asset; Current fetches the instance held by the
 * EnvironmentController on first access and caches it.
 */
using UnityEngine;

namespace Atmos
{
    public class AtmosSettings : ScriptableObject
    {
        static AtmosSettings m_Current;
        public static AtmosSettings Current { get { if (m_Current == null) m_Current = EnvironmentController.Instance.settings; return m_Current; } }
        public Shader skyboxShader;
        public int postProcessingLayer = 8;
        public int PlayerTag = 5;
        public int CameraTag = 4;
        public LayerMask rainCollisionMask = -1;
    }
}
