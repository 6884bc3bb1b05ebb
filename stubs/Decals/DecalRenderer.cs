// Stand-in for the SCDecals decal renderer: holds its settings; no decals are drawn here.
using UnityEngine;

namespace SCDecals
{
    public class DecalRenderer : MonoBehaviour
    {
        public static DecalRenderer Instance { get; private set; }

        public bool renderNormals { get; set; }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            if (Instance == this)
                Instance = null;
        }

        public void Update()
        {
        }
    }
}
