using BepInEx;
using BepInEx.Logging;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using RoR2;
using R2API.Utils;
using MonoMod.RuntimeDetour; // for hooking
using MonoMod.RuntimeDetour.HookGen;
using BriteFenMods;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using UnityEngine.Rendering;
using System;

[module: UnverifiableCode]
#pragma warning disable CS0618

namespace EnigmaticThunder.Util
{ // UEQoL breaks without this
    [AttributeUsage(AttributeTargets.Class)]
    public class ManualNetworkRegistrationAttribute : Attribute
    {
        public ManualNetworkRegistrationAttribute()
        { }
    }
}
namespace R2API.Utils
{ // DynamicBone breaks without this
    [AttributeUsage(AttributeTargets.Class)]
    public class ManualNetworkRegistrationAttribute : Attribute
    {
        public ManualNetworkRegistrationAttribute()
        { }
    }
}

namespace SkysieCaptain
{
    [BepInPlugin("com.WelvoTor.SkysieCaptain", "SkysieCaptain", "1.0")]
    public class SkysieCaptainPlugin : BaseUnityPlugin
    {
        private Modification Tail;
        private static GameObject LastModelObject = null;
        private static List<Modification> ModificationList = new List<Modification>();
        private static Dictionary<GameObject, AppliedModifications> ModifiedObjects = new Dictionary<GameObject, AppliedModifications>();
        private static AssetBundle assetBundle;
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        public static SkinDef SkinDef { get; private set; } 

            private static void SkinDefApply(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
            {
                // orig runs first so the skin's own mesh, material and activation changes are in
                // place before the tail is added or removed.
                orig(self, modelObject);
                RemoveInvalidModelObjects();
                AppliedModifications AppliedMods;
                // TryGetValue leaves AppliedMods null when this model has no record, which is what
                // both branches below test.
                ModifiedObjects.TryGetValue(modelObject, out AppliedMods);
                try
                {
                    if (self != SkysieCaptainPlugin.SkinDef)
                    {
                        if (AppliedMods != null)
                        {
                            ClearSkinModifications(modelObject, AppliedMods);
                            return;
                        }
                    }
                    else
                    {
                        // A model that already has a record is left alone, so applying this skin
                        // twice does not add a second tail.
                        if (AppliedMods == null)
                        {
                            // we don't need anything that is applied previously, so just replace it with a new object.
                            AppliedModifications instance = new AppliedModifications();
                            ModifiedObjects.Add(modelObject, instance);
                            ApplySkinModifications(modelObject, instance);
                        }
                    }
                }
                catch (Exception e)
                {
                    InstanceLogger.LogWarning("An error occured while adding accessories to a skin");
                    InstanceLogger.LogError(e);
                }
            }

            private static void RemoveInvalidModelObjects()
            {
                // ToList copies the keys first, because removing from a dictionary while
                // enumerating its Keys would throw.
                foreach (GameObject key in ModifiedObjects.Keys.Where(el => !el).ToList())    // destroyed objects evaluate to false
                {
                    ModifiedObjects.Remove(key);
                }
            } 
            /// <summary>
            /// Every modification is in OtherModifications, and base-model ones are also on the
            /// stack. Popping undoes the bone insertions last-in first-out, so each stored
            /// boneIndex and boneCount still matches the bone array as it was when that
            /// modification was inserted.
            /// </summary>
            private static void ClearSkinModifications(GameObject modelObject, AppliedModifications modifications)
            {
                while (modifications.BaseModelModifications.Count > 0)
                {
                    clearModification(modifications.BaseModelModifications.Pop(), modelObject, modifications);
                }
                // This loop ends only because clearModification removes the entry from the list on
                // each pass.
                while (modifications.OtherModifications.Count > 0)
                {
                    clearModification(modifications.OtherModifications[0], modelObject, modifications);
                }
                // Dropping the record lets the next apply of this skin on the same model add the
                // tail again.
                ModifiedObjects.Remove(modelObject);
            }

            /// <summary>
            /// All models share one ModificationList, so each model gets its own copy of every
            /// modification, whose instance fields then hold that model's objects.
            /// </summary>
            private static void ApplySkinModifications(GameObject modelObject, AppliedModifications modifications)
            {
                CharacterModel charModel = modelObject.GetComponent<CharacterModel>();

                // applies a skin modification to the model that this component is attached to
                LastModelObject = modelObject;

                //generic handler for applying table of modifications
                foreach (Modification instance in ModificationList)
                {
                    ApplyModification(modelObject, charModel, instance.Clone(), modifications);
                }
            }
            private static void ApplyModification(GameObject modelObject, CharacterModel characterModel, Modification modification, AppliedModifications modifications)
            {
                string bodyname = modification.bodyname;    //useless now, idea behind is to provide serparate modifications with different parameters for different bodies
                string parentname = modification.parentname;


                //find the parent
                Transform parent = BriteFenMods.Utils.FindChildInTree(modelObject.transform, parentname);

                // Errors here, such as a missing parent or a null armature, surface as exceptions
                // caught in SkinDefApply.
                GameObject instance;
                //if the object affects the base model, add it to the base model, otherwise, add it to the body root
                if (modification.affectsbasemodel)
                {
                    // add the model as a child of the parent bone
                    instance = Instantiate(modification.prefab, parent, false);
                    instance.name = BriteFenMods.Utils.RemoveCloneNaming(instance.name);
                    modification.instance = instance;
                    // In the base-model branch the instance itself serves as the armature that the
                    // DynamicBone root is searched under.
                    modification.inst_armature = instance;

                    //base model renderers
                    SkinnedMeshRenderer[] baseRenderers = GetBaseSkinRenderers(modelObject);
                    // The bone list is read from the first base renderer only, and every base
                    // renderer then gets the same extended array, so at least one base renderer is
                    // required.
                    List<Transform> boneList = baseRenderers[0].bones.ToList();
                    int TargetIndex = FindBoneIndex2(parent, boneList);

                    Transform[] NewBonesArray = BoneArrayBuilder(modification.instance.transform); //save how many bones are added so if teh skin is removed, a precise number of bones can be removed
                    // Example: with 50 bones and a target index of 20, a prefab contributing 5
                    // bones fills slots 20 to 24, and the old bones from 20 onward move to 25 to
                    // 54.
                    boneList.InsertRange(TargetIndex, NewBonesArray);

                    modification.boneIndex = TargetIndex;
                    modification.boneCount = NewBonesArray.Length;

                    foreach (SkinnedMeshRenderer r in baseRenderers)
                    {
                        r.bones = boneList.ToArray();
                    }
                    modifications.BaseModelModifications.Push(modification);
                }
                else
                {
                    // add the model to the root of the transform
                    instance = Instantiate(modification.prefab, modelObject.transform, false);
                    instance.name = BriteFenMods.Utils.RemoveCloneNaming(instance.name);
                    modification.instance = instance;
                    // find the armature
                    Transform armature = GetArmature(instance);
                    if (armature == null)
                    {
                        Debug.Log("Armature not found");
                    }
                    else
                    {
                        Debug.Log("armature found: " + armature.name);
                    }
                    //parent under bone
                    armature.transform.SetParent(parent, false);
                    modification.inst_armature = armature.gameObject;

                }

                modification.instance = instance;

                // The DynamicBone is added to the instance, but its root is searched under
                // inst_armature, so for the non-base branch the root must lie under the reparented
                // armature.
                var DB = modification.instance.AddComponent<DynamicBone>();
                modification.inst_dynamicBone = DB;
                List<DynamicBoneCollider> Colliders = new List<DynamicBoneCollider>();
                foreach (DynamicBoneColliderData DBCD in modification.dynamicBoneData.m_Colliders)
                {
                    // Collider parents are searched by name across the whole model, so colliders
                    // land on the character's own bones and are destroyed when the modification is
                    // cleared.
                    Transform DBCD_Collider_parent = BriteFenMods.Utils.FindChildInTree(modelObject.transform, DBCD.m_parent_name);
                    DynamicBoneCollider DBC = DBCD_Collider_parent.gameObject.AddComponent<DynamicBoneCollider>();
                    DBC.m_Direction = DBCD.m_Direction;
                    DBC.m_Center = DBCD.m_Center;
                    DBC.m_Bound = DBCD.m_Bound;
                    DBC.m_Radius = DBCD.m_Radius;
                    DBC.m_Height = DBCD.m_Height;
                    Colliders.Add(DBC);
                }
                modification.inst_DB_colliders = Colliders;
                Transform DB_Root = BriteFenMods.Utils.FindChildInTree(modification.inst_armature.transform, modification.dynamicBoneData.m_Root);

                DB.m_Root = DB_Root;
                DB.m_Damping = modification.dynamicBoneData.m_Damping;
                DB.m_DampingDistrib = modification.dynamicBoneData.m_DampingDistrib;
                DB.m_Elasticity = modification.dynamicBoneData.m_Elasticity;
                DB.m_ElasticityDistrib = modification.dynamicBoneData.m_ElasticityDistrib;
                DB.m_Stiffness = modification.dynamicBoneData.m_Stiffness;
                DB.m_StiffnessDistrib = modification.dynamicBoneData.m_StiffnessDistrib;
                DB.m_Inert = modification.dynamicBoneData.m_Inert;
                DB.m_InertDistrib = modification.dynamicBoneData.m_InertDistrib;
                DB.m_Radius = modification.dynamicBoneData.m_Radius;
                DB.m_RadiusDistrib = modification.dynamicBoneData.m_RadiusDistrib;
                DB.m_EndLength = modification.dynamicBoneData.m_EndLength;
                DB.m_EndOffset = modification.dynamicBoneData.m_EndOffset;
                DB.m_Gravity = modification.dynamicBoneData.m_Gravity;
                DB.m_Force = modification.dynamicBoneData.m_Force;
                DB.m_Colliders = Colliders;
                DB.m_Exclusions = new List<Transform>();
                // Exclusion names are searched only below the DynamicBone root. Names that are not
                // found are logged and skipped rather than failing the apply.
                foreach (string E in modification.dynamicBoneData.m_Exclusions)
                {
                    Transform ET = BriteFenMods.Utils.FindChildInTree(DB_Root, E);
                    if (ET != null)
                    {
                        DB.m_Exclusions.Add(ET);
                    }
                    else
                    {
                        Debug.Log("Tried to exclude a transform that could not be found");
                    }
                }
                DB.m_FreezeAxis = modification.dynamicBoneData.m_FreezeAxis;

                //get the renderer that this modification provides and add it to baseRendererInfos
                SkinnedMeshRenderer[] renderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                // The array grows by exactly the number of new renderers, and the loop fills only
                // the new tail slots.
                Array.Resize(ref characterModel.baseRendererInfos, characterModel.baseRendererInfos.Length + renderers.Length);
                if (renderers.Length != 0)
                {
                    // n counts down from the number of new renderers, so slot Length - n receives
                    // renderers[Length - n]. Example: with 3 existing entries and 2 new renderers,
                    // the array becomes 5 long, index 3 gets renderers[0] and index 4 gets
                    // renderers[1].
                    int n = renderers.Length;
                    foreach (SkinnedMeshRenderer renderer in renderers)
                    {
                        characterModel.baseRendererInfos[characterModel.baseRendererInfos.Length - n] = new CharacterModel.RendererInfo
                        {
                            renderer = renderers[renderers.Length - n],
                            ignoreOverlays = false,
                            defaultShadowCastingMode = ShadowCastingMode.On,
                            defaultMaterial = renderer.sharedMaterial
                        };
                        n--;
                    }
                }

                // Every modification goes into this list, including base-model ones that were
                // already pushed onto the stack.
                modifications.OtherModifications.Add(modification);
            }
            private static void clearModification(Modification modification, GameObject modelObject, AppliedModifications modifications)
            {
                //get all colliders referenced in the modification, destroy those colliders
                foreach (DynamicBoneCollider Col in modification.inst_DB_colliders)
                {
                    // Only the collider components are destroyed. The bones they sit on belong to
                    // the character and remain.
                    Destroy(Col);
                }
                //if the object affects the base model, unapply the model mods
                if (modification.affectsbasemodel)
                {
                    SkinnedMeshRenderer[] baseRenderers = GetBaseSkinRenderers(modelObject);
                    List<Transform> boneList = baseRenderers[0].bones.ToList();

                    // This removes the same range that ApplyModification inserted. It relies on
                    // ClearSkinModifications clearing base-model modifications in reverse order of
                    // insertion.
                    boneList.RemoveRange(modification.boneIndex, modification.boneCount);

                    foreach (SkinnedMeshRenderer r in baseRenderers)
                    {
                        r.bones = boneList.ToArray();
                    }
                }
                Destroy(modification.inst_dynamicBone);
                Destroy(modification.inst_armature);
                Destroy(modification.instance);
                // Removal must succeed for the while loop in ClearSkinModifications to finish.
                if (!(modifications.OtherModifications.Remove(modification))) InstanceLogger.LogError("Skin Modification was not removed");
            }
            private static int FindBoneIndex(Transform targetBone, List<Transform> BoneList)
            {
                if (targetBone.parent.name.Contains("Armature"))
                {
                    return BoneList.Count;
                }
                else
                {

                    Transform parentBone = targetBone.parent;
                    int siblingIndex = targetBone.GetSiblingIndex();
                    int childCount = parentBone.childCount;
                    //if it is the last child in relation to the direct parent, assume that it is last in the list of bones 
                    if (siblingIndex == childCount - 1)
                    {
                        return FindBoneIndex(targetBone.parent, BoneList);
                    }
                    else
                    {
                        Transform nextBone = targetBone.parent.GetChild(siblingIndex + 1);
                        int BoneIndex;
                        BoneIndex = BoneList.FindIndex(x => x == nextBone);
                        if (BoneIndex == -1)
                        {
                            FindBoneIndex(nextBone, BoneList);
                        }
                        return BoneIndex;
                    }
                }
            }
            /// <summary>
            /// Returns the index of the first bone after the target that is neither the target nor
            /// one of its descendants, so inserting there places new bones right after the target's
            /// subtree. If no such bone follows the target, Count is returned.
            /// </summary>
            private static int FindBoneIndex2(Transform targetBone, List<Transform> BoneList)
            {
                Dictionary<Transform, bool> SearchedBoneKeys = new Dictionary<Transform, bool>();

                //idea here is to add all bones found in the tree to a dictionary using their unique transform combined with whether or not they are a child of the target bone
                //then if their parent bone is found to be false, break the loop. problem is that it requires all the parent bones to be found already. to fix this, it could record the index as it loops.
                int targetBoneIndex = 99999;
                for (int i = 0; i < BoneList.Count; i++)
                {
                    Transform currentBone = BoneList[i];
                    // Bones named ROOT are recorded as non-descendants and are never checked
                    // against the target.
                    if (currentBone.name == "ROOT")
                    {
                        Debug.Log("Root added to dict");
                        // Dictionary.Add throws if the same transform appears twice in the bone
                        // list.
                        SearchedBoneKeys.Add(currentBone, false);
                        continue;
                    }
                    if (currentBone == targetBone) targetBoneIndex = i; //record if it is the target bone
                    if (currentBone.transform.parent == targetBone) //test if that bone's parent is the target
                    {
                        Debug.Log("target added to dict");
                        SearchedBoneKeys.Add(currentBone, true);
                        continue;
                    }
                    Transform currentParent = currentBone.transform.parent;
                    if (SearchedBoneKeys.ContainsKey(currentParent))
                    {
                        if (SearchedBoneKeys[currentParent])
                        {
                            Debug.Log("child added to dict");
                            SearchedBoneKeys.Add(currentBone, true);
                        }
                        else
                        {
                            Debug.Log("Non-Child added to dict");
                            SearchedBoneKeys.Add(currentBone, false);
                            // A non-descendant seen before the target is only recorded and does
                            // not end the search.
                            if (i > targetBoneIndex) //if the target has been found and it is the first non child, return its index as the output
                            {
                                return i;
                            }
                        }
                    }
                    else
                    {
                        // A bone whose parent has not been seen is not recorded, so its own
                        // children also fall into this branch.
                        Debug.Log("A bone was found whose parent was not in the dictionary");
                        Debug.Log("Bone Name: " + currentBone.name);
                        Debug.Log("Parent Name: " + currentParent.name);
                    }
                }
                return BoneList.Count;
            }
            /// <summary>
            /// Only skinned renderers that are direct children of the model object count as base
            /// renderers. Renderers nested inside added prefabs are excluded.
            /// </summary>
            private static SkinnedMeshRenderer[] GetBaseSkinRenderers(GameObject modelObject)
            {
                var AllSkinRenderers = modelObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                List<SkinnedMeshRenderer> OutputRenderers = new List<SkinnedMeshRenderer>();
                foreach (SkinnedMeshRenderer r in AllSkinRenderers)
                {
                    if (r.transform.parent == modelObject.transform)
                    {
                        OutputRenderers.Add(r);
                    }
                }
                return OutputRenderers.ToArray();
            }
            private static Transform[] BoneArrayBuilder(Transform NewBoneRoot) //revised for new acc structure
            {
                //all transforms are collected by the helper into this list
                List<Transform> output = new List<Transform>();
                BoneArrayBuilderHelper(NewBoneRoot, output);
                return output.ToArray();
            }
            /// <summary>
            /// The walk is depth-first pre-order, so a parent always comes before its children.
            /// Transforms whose names end in _end are left out, but their children are still
            /// visited.
            /// </summary>
            private static void BoneArrayBuilderHelper(Transform parent, List<Transform> list)
            {
                if (!parent.name.EndsWith("_end"))
                {
                    list.Add(parent);
                }
                for (int i = 0; i < parent.childCount; i++)
                {
                    BoneArrayBuilderHelper(parent.GetChild(i), list);
                }
                return;
            }
            private static Transform GetArmature(GameObject obj) //get the instance's armature, prevents issues with many skinnedmeshrenderers
            {
                return GetArmatureHelper(obj);
            }
            /// <summary>
            /// The match is a case-insensitive substring match, and the object itself is checked
            /// before its children. The first match in depth-first order wins, and null is returned
            /// when nothing matches.
            /// </summary>
            private static Transform GetArmatureHelper(GameObject obj)
            {
                //look for an object with the name 'armature' in it
                if (obj.name.ToLower().Contains("armature"))
                {
                    return obj.transform;
                }
                else
                {
                    //recursively loop through the children to look for the armature
                    for(int i = 0; i < obj.transform.childCount; i++)
                    {
                        Transform iTransform = GetArmatureHelper(obj.transform.GetChild(i).gameObject);
                        if (iTransform)
                        {
                            return iTransform;
                        }
                    }
                    return null;
                }
            }

        internal static SkysieCaptainPlugin Instance { get; private set; }
        /// <summary>
        /// This evaluates to null when no plugin instance is set, or when Unity considers the
        /// instance destroyed.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance ? Instance.Logger : null;
        private void Awake()
        {
            // set the instance
            Instance = this;
        }

        private void Start()
        {
            // The SkinDef.Apply hook is installed before anything else, so the first skin
            // application already passes through SkinDefApply.
            BeforeAwake();
            using (System.IO.Stream bundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SkysieCaptain.welvotorskysiecaptain"))
            {
                // The bundle is loaded from the embedded resource before ReplaceShaders and
                // AfterAwake run, because both of them load assets from it.
                assetBundle = AssetBundle.LoadFromStream(bundleStream);
            }
            // Skin creation waits until the body catalog is ready, because it looks up the body
            // prefab and its index there.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));
            ReplaceShaders();
            AfterAwake();
        }

        private void BeforeAwake()
        {
            // hooks
            new Hook(
                typeof(SkinDef).GetMethod("Apply"),
                new Action<Action<SkinDef, GameObject>, SkinDef, GameObject>(SkinDefApply)
            ).Apply();
        }
        private void AfterAwake()
        {
            // until these are loaded from unity, we can't do the accessory assignment
            Tail = new Modification("deeznuts.prefab", "pelvis", "CaptainBody", true, assetBundle);

            Tail.dynamicBoneData = new DynamicBoneData(
            root: "TailRoot.001",
            damping: 0.30f,
            damping_dist: null,
            elasticity: 0.15f,
            elasticity_dist: null,
            stiffness: 0.15f,
            stiffness_dist: null,
            inert: 0.1f,
            inert_dist: null,
            radius: 0.0f,
            radius_dist: null,
            end_length: 0.0f,
            end_offset: new Vector3(0, 0, 0),
            gravity: new Vector3(0, 0, 0),
            force: new Vector3(0, 0, 0),
            colliders: new List<DynamicBoneColliderData>(),
            exclusions: new List<string>(),
            freeze_axis: DynamicBone.FreezeAxis.None);

            ModificationList.Add(Tail);
        }

        private static void ReplaceShaders()
        {
            // The skin definition below loads the same material paths for its renderer infos.
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/wicker/capt.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/wicker/moz.mat", "Hopoo Games/Deferred/Standard"));
        }

        // This just loads a material with its shader already replaced. 
        private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialPath);
            // Shader.Find returns null when no loaded shader has this name.
            material.shader = Shader.Find(shaderName);
            return material;
        }

        /// <summary>
        /// adds custom strings to the default language pool so that the skin name appears correctly
        /// </summary>
        private static void LanguageLoadStrings(
            Action<Language> orig,
            Language self)
        {
            // orig runs first so the language's own strings are loaded before the skin name token
            // is set.
            orig(self);
            self.SetStringByToken("WELVOTOR_SKIN_SKYSIECAPTAIN_NAME","joe");
        }

        /// <summary>
        /// replaces SkinDef.Awake while the skin is being created, so a method that does nothing prevents it from running
        /// </summary>
        private static void Nothing(
            Action<SkinDef> orig,
            SkinDef self)
        {
            return;
        }

        private static void BodyCatalogInit()
        {
            // ScriptableObject.CreateInstance runs Awake immediately, before the skin's fields are
            // filled in. Awake is therefore suppressed only while this skin is created, and the
            // hook is removed right after so other skins run Awake normally.
            MethodInfo Method = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            HookEndpointManager.Add(Method, new Action<Action<SkinDef>, SkinDef>(Nothing));
            AddCaptainBodySkysieCaptainSkin();
            // Removal works with a new delegate because delegates to the same static method
            // compare equal.
            HookEndpointManager.Remove(Method, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }
        /// <summary>
        /// caches the created skindef
        /// </summary>
        private static void CaptainBodySkysieCaptainSkinAdded(
            SkinDef skinDef,
            GameObject bodyPrefab)
        {
            //add a referance to the skindef to the plugin's SkinDef
            SkinDef = skinDef;
            return;
        }

        /// <summary>
        /// Searches for the Captain's body prefab and adds the new skin to it
        /// </summary>
        private static void AddCaptainBodySkysieCaptainSkin()
        {
            string BodyName = "CaptainBody";
            string SkinName = "SkysieCaptain";
            try
            {
                // find the body prefab and a few of its components
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(BodyName);
                GameObject modelPrefab = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
                ModelSkinController skinController = modelPrefab.GetComponent<ModelSkinController>();
                // The renderer indexes used below are positions in this result, which follow the
                // prefab's hierarchy order, so they depend on the layout of the body prefab.
                Renderer[] renderers = modelPrefab.GetComponentsInChildren<Renderer>(true);

                SkinDef r2API_skin = ScriptableObject.CreateInstance<SkinDef>();
                r2API_skin.icon = assetBundle.LoadAsset<Sprite>("Assets/OAOAOOAO/unknown.png");
                r2API_skin.name = SkinName;
                r2API_skin.nameToken = "WELVOTOR_SKIN_SKYSIECAPTAIN_NAME";
                r2API_skin.rootObject = modelPrefab;

                //null values
                r2API_skin.baseSkins = Array.Empty<SkinDef>();
                r2API_skin.unlockableDef = null;

                #region Skin Details
                r2API_skin.gameObjectActivations = new SkinDef.GameObjectActivation[]
                {
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[1].gameObject,
                        shouldActivate = false
                    },
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[2].gameObject,
                        shouldActivate = false
                    },
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[3].gameObject, //unused mesh
                        shouldActivate = false
                    },
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[5].gameObject,
                        shouldActivate = false
                    },
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[6].gameObject,
                        shouldActivate = false
                    }
                };

                r2API_skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/wicker/capt.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[0]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/wicker/moz.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[4]
                    }
                };

                r2API_skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SkysieCaptain\\Meshes\\Captain.mesh"),
                        renderer = renderers[0]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SkysieCaptain\\Meshes\\CaptainGunArm.mesh"),
                        renderer = renderers[4]
                    }
                };

                r2API_skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                r2API_skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                #endregion

                // add the new skindef to the controller, and then replace the skins array in the body catalog accessed by the body index with the
                // new skins array. because the skins are an array of skindefs, you have to reallocate the 
                // array every time you add a new skin.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = r2API_skin;
                // The catalog entry for this body is pointed at the resized array, because the
                // resize replaced the controller's array with a new one.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
                // This runs only if every step above succeeded. Otherwise SkinDef stays null and
                // SkinDefApply never matches this skin.
                CaptainBodySkysieCaptainSkinAdded(r2API_skin, bodyPrefab);
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning("Failed to add \"" + SkinName + "\" skin to \"" + BodyName + "\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// One instance describes one attachment. The copy applied to a model holds that model's
        /// inst_ fields and bone range.
        /// </summary>
        private class Modification // custom class that contains all data about a modification. Now returns the prefab for proper asset loading
        {
            public string prefabpath;
            public string bodyname;
            public string parentname;
            public GameObject prefab;
            public bool affectsbasemodel;
            public DynamicBoneData dynamicBoneData;
            //base model modifications store the index and number of bones they added
            public int boneIndex;
            public int boneCount;

            public GameObject instance;
            public GameObject inst_armature;
            public DynamicBone inst_dynamicBone;
            public List<DynamicBoneCollider> inst_DB_colliders = new List<DynamicBoneCollider>();
            public Modification(string PrefabPath, string ParentName, string BodyName, bool AffectsBaseModel, AssetBundle assetBundle)
            {
                bodyname = BodyName;
                prefabpath = PrefabPath;
                parentname = ParentName;
                affectsbasemodel = AffectsBaseModel;
                prefab = assetBundle.LoadAsset<GameObject>(prefabpath);
                if (prefab == null)
                {
                    Debug.Log("Asset at " + PrefabPath + " was not loaded");
                }
            }
            public Modification Clone() => (Modification)MemberwiseClone();
        }
        /// <summary>
        /// Holds the modifications applied to one model object. It is keyed by that object in
        /// ModifiedObjects.
        /// </summary>
        private class AppliedModifications //custom class that contains a reference to all applied mods.
        {
            public List<Modification> OtherModifications;                      //converted basemodel check to another list so it doesn't break due to index calls
            public Stack<Modification> BaseModelModifications;                  //converted base modelmods to a stack since they get added in reverse order when cleared
            public AppliedModifications() //class constructor
            {
                BaseModelModifications = new Stack<Modification>();
                OtherModifications = new List<Modification>();
            }
        }
        private class DynamicBoneData
        {

            public string m_Root;
            public float m_Damping;
            public AnimationCurve m_DampingDistrib;
            public float m_Elasticity;
            public AnimationCurve m_ElasticityDistrib;
            public float m_Stiffness;
            public AnimationCurve m_StiffnessDistrib;
            public float m_Inert;
            public AnimationCurve m_InertDistrib;
            public float m_Radius;
            public AnimationCurve m_RadiusDistrib;
            public float m_EndLength;
            public Vector3 m_EndOffset;
            public Vector3 m_Gravity;
            public Vector3 m_Force;
            public List<DynamicBoneColliderData> m_Colliders;
            public List<string> m_Exclusions;
            public DynamicBone.FreezeAxis m_FreezeAxis;

            public DynamicBoneData(
                string root,
                float damping,
                AnimationCurve damping_dist,
                float elasticity,
                AnimationCurve elasticity_dist,
                float stiffness,
                AnimationCurve stiffness_dist,
                float inert,
                AnimationCurve inert_dist,
                float radius,
                AnimationCurve radius_dist,
                float end_length,
                Vector3 end_offset,
                Vector3 gravity,
                Vector3 force,
                List<DynamicBoneColliderData> colliders,
                List<string> exclusions,
                DynamicBone.FreezeAxis freeze_axis)
            {
                m_Root = root;
                m_Damping = damping;
                m_DampingDistrib = damping_dist;
                m_Elasticity = elasticity;
                m_ElasticityDistrib = elasticity_dist;
                m_Stiffness = stiffness;
                m_StiffnessDistrib = stiffness_dist;
                m_Inert = inert;
                m_InertDistrib = inert_dist;
                m_Radius = radius;
                m_RadiusDistrib = radius_dist;
                m_EndLength = end_length;
                m_EndOffset = end_offset;
                m_Gravity = gravity;
                m_Force = force;
                m_Colliders = colliders;
                m_Exclusions = exclusions;
                m_FreezeAxis = freeze_axis;
            }
        }
        private class DynamicBoneColliderData
        {
            public string m_parent_name;
            #region
            public DynamicBoneCollider.Direction m_Direction;
            public Vector3 m_Center;
            public DynamicBoneCollider.Bound m_Bound;
            public float m_Radius;
            public float m_Height;
            #endregion

            public DynamicBoneColliderData(string parent_name, DynamicBoneCollider.Direction direction, Vector3 Center, DynamicBoneCollider.Bound bound, float radius, float height)
            {
                m_parent_name = parent_name;
                m_Direction = direction;
                m_Center = Center;
                m_Bound = bound;
                m_Radius = radius;
                m_Height = height;
            }
        }
    }
}
