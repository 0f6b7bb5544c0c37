// Stand-in for Unity's LayerMask, with the project's layer names beside it.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        private int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask layerMask)
        {
            return layerMask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { mask = intVal };
        }

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(ProjectLayers.names, layerName);
        }
    }

    /// <summary>
    /// The project's own settings (Unity keeps them in its project settings): Unity's built-in
    /// layers plus the game's "Evade" layer, at a free user layer.
    /// </summary>
    internal static class ProjectLayers
    {
        internal static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "Evade",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };
    }
}
