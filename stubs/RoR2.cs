// Stand-in for the game's own code (namespace RoR2): the skin, model, catalog and language types
// with only the members that the plug-in and the example host use. Methods that the plug-in
// hooks are kept from inlining so that no caller bypasses a detour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement { }

        public struct ProjectileGhostReplacement { }

        // A skin is meant to awake with its fields already loaded.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            if (!rootObject) Debug.Log("A SkinDef awoke without a rootObject");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Apply(GameObject modelObject)
        {
            foreach (GameObjectActivation activation in gameObjectActivations)
            {
                activation.gameObject.SetActive(activation.shouldActivate);
            }
            foreach (MeshReplacement replacement in meshReplacements)
            {
                ((SkinnedMeshRenderer)replacement.renderer).sharedMesh = replacement.mesh;
            }
            modelObject.GetComponent<CharacterModel>().baseRendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
        }
    }

    public class UnlockableDef : ScriptableObject { }

    public class CharacterModel : MonoBehaviour
    {
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();

        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;

        public void ApplySkin(int skinIndex) => skins[skinIndex].Apply(gameObject);
    }

    // Runs the callbacks once a resource is ready, or at once when it is ready already.
    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static readonly ResourceAvailability availability = new ResourceAvailability();

        // The skins of each body, by body index.
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins).ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);

        public static int FindBodyIndex(GameObject bodyPrefab) => Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    public class Language
    {
        private Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        // Loads the language's own strings anew; the stand-in has none of the game's.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            stringsByToken = new Dictionary<string, string>();
        }

        public void SetStringByToken(string token, string localizedString) => stringsByToken[token] = localizedString;

        public string GetLocalizedStringByToken(string token) => stringsByToken.GetValueOrDefault(token, token);
    }
}
