// Stand-in for the Unity engine: LayerMask.
namespace UnityEngine
{
    /// <summary>A bit mask of layers. Layer names come from a table the host fills with SetLayerName.</summary>
    public struct LayerMask
    {
        private static readonly string[] layerNames = CreateBuiltinNames();

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        private static string[] CreateBuiltinNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        /// <summary>Names a layer (0..31), as the project's tag and layer settings do.</summary>
        public static void SetLayerName(int layer, string name)
        {
            layerNames[layer] = name;
        }

        /// <summary>The layer's name, or "" when the layer has none.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31)
            {
                return "";
            }
            return layerNames[layer] ?? "";
        }

        /// <summary>The layer index of a name, or -1 when no layer has it.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
            {
                if (!string.IsNullOrEmpty(layerNames[i]) && layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The mask of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
