using UnityEngine;

namespace BriteFenMods
{
    public static class Utils
    {
        /// <summary>
        /// Finds the transform of exactly this name at or below the given one, depth first, or
        /// null when there is none.
        /// </summary>
        public static Transform FindChildInTree(Transform parent, string name)
        {
            if (parent.name == name)
            {
                return parent;
            }
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform found = FindChildInTree(parent.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes off the "(Clone)" that Instantiate adds to a copy's name.
        /// </summary>
        public static string RemoveCloneNaming(string name)
        {
            return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
        }
    }
}
