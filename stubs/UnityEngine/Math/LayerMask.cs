// Stand-in for UnityEngine.LayerMask: a layer bit mask plus a fixed table of the project's layer names.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        // Unity's built-in layers, then the names the game's scripts ask for, in alphabetical order from 8.
        static readonly string[] s_Names = BuildNames();

        static string[] BuildNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string[] project =
            {
                "BackgroundImage", "Character", "Grass", "Inventory", "Item", "Obstacle", "Player",
                "PostProcessingVolumes", "Road", "Stone", "Terrain", "Trees", "Vehicle", "Wood"
            };
            for (int i = 0; i < project.Length; i++) names[8 + i] = project[i];
            return names;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        // -1 for an unknown name.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_Names, layerName);
        }
        // Empty string for an unnamed layer.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31) return "";
            return s_Names[layer] ?? "";
        }
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
