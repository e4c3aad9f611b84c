// The host's part, which the game and the BepInEx loader play: builds Captain's body and fills
// the body catalog with it, loads the plug-in, and lets a player pick and switch skins.
using System;
using System.Linq;
using RoR2;
using SkysieCaptain;
using UnityEngine;
using UnityEngine.Rendering;

public static class CaptainHost
{
    // The body with its model: an armature and seven renderers bound to its bones, and a default skin.
    public static GameObject BuildCaptainBody()
    {
        GameObject model = new GameObject("mdlCaptain");
        string[] meshNames = { "CaptainMesh", "CaptainHat", "CaptainCoat", "CaptainUnusedMesh", "CaptainGunArmMesh", "CaptainShoulder", "CaptainCape" };
        SkinnedMeshRenderer[] renderers = meshNames.Select(meshName => Bone(meshName, model.transform).gameObject.AddComponent<SkinnedMeshRenderer>()).ToArray();
        Transform root = Bone("ROOT", model.transform);
        Transform pelvis = Bone("pelvis", Bone("base", root));
        Bone("calf.l", Bone("thigh.l", pelvis));
        Bone("thigh.r", pelvis);
        Bone("chest", Bone("stomach", pelvis.parent));
        foreach (SkinnedMeshRenderer renderer in renderers)
        {
            renderer.bones = root.gameObject.GetComponentsInChildren<Transform>(true);
            renderer.sharedMesh = new Mesh { name = renderer.name };
        }
        model.AddComponent<CharacterModel>();

        SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
        defaultSkin.name = "skinCaptainDefault";
        defaultSkin.rootObject = model;
        defaultSkin.gameObjectActivations = renderers.Select(r => new SkinDef.GameObjectActivation { gameObject = r.gameObject, shouldActivate = true }).ToArray();
        defaultSkin.meshReplacements = renderers.Select(r => new SkinDef.MeshReplacement { renderer = r, mesh = r.sharedMesh }).ToArray();
        defaultSkin.rendererInfos = renderers.Select(r => new CharacterModel.RendererInfo { renderer = r, defaultShadowCastingMode = ShadowCastingMode.On }).ToArray();
        model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };

        GameObject body = new GameObject("CaptainBody");
        model.transform.SetParent(body.transform, false);
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        return body;
    }

    private static Transform Bone(string name, Transform parent)
    {
        Transform bone = new GameObject(name).transform;
        bone.SetParent(parent, false);
        return bone;
    }

    // As the loader does: the plug-in is added to a GameObject (Awake), then the engine calls Start.
    public static SkysieCaptainPlugin LoadPlugin()
    {
        GameObject manager = new GameObject("BepInEx_Manager");
        SkysieCaptainPlugin plugin = manager.AddComponent<SkysieCaptainPlugin>();
        manager.SendMessage("Start");
        return plugin;
    }

    // The game starting with the plug-in loaded; gives Captain's model.
    public static GameObject StartGame()
    {
        // The order matters: the body goes into the catalog before the plug-in loads, and
        // MakeAvailable runs last, so any callback passed to
        // BodyCatalog.availability.CallWhenAvailable during Awake or Start runs here, after the
        // catalog is filled.
        GameObject body = BuildCaptainBody();
        // The catalog stores the skins array that the controller holds at this moment, as body
        // index 0.
        BodyCatalog.SetBodyPrefabs(new[] { body });
        LoadPlugin();
        BodyCatalog.availability.MakeAvailable();
        return body.GetComponent<ModelLocator>().modelTransform.gameObject;
    }

    public static void Main()
    {
        GameObject model = StartGame();
        ModelSkinController skinController = model.GetComponent<ModelSkinController>();
        Console.WriteLine("Captain's skins: " + string.Join(", ", skinController.skins.Select(skin => skin.name)));
        Language language = new Language();
        language.LoadStrings();
        // GetLocalizedStringByToken gives the token itself when no string is set for it, so a
        // missing name prints as its token.
        Console.WriteLine("The new skin's name: " + language.GetLocalizedStringByToken(SkysieCaptainPlugin.SkinDef.nameToken));

        // IndexOf gives -1 when the plug-in's skin is not in the controller's array, and
        // ApplySkin(-1) would then throw on the array index.
        int skinIndex = Array.IndexOf(skinController.skins, SkysieCaptainPlugin.SkinDef);
        skinController.ApplySkin(skinIndex);
        Report(model, "Wearing SkysieCaptain");
        // Wearing the same skin twice in a row, then switching away and back, shows whether each
        // application adds the tail again or takes it off.
        skinController.ApplySkin(skinIndex);
        Report(model, "Wearing it again");
        skinController.ApplySkin(0);
        Report(model, "Back to the default skin");
        skinController.ApplySkin(skinIndex);
        Report(model, "SkysieCaptain once more");
    }

    private static void Report(GameObject model, string what)
    {
        // Counts tails over the whole model, inactive objects included, so a duplicate tail from a
        // repeated application would show here.
        DynamicBone[] tails = model.GetComponentsInChildren<DynamicBone>(true);
        // Uses the first renderer, CaptainMesh. Each renderer has its own array, and the host
        // fills each with the same eight transforms.
        Transform[] bones = model.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0].bones;
        Console.WriteLine(what + ": " + tails.Length + " tail(s)");
        foreach (DynamicBone tail in tails)
        {
            // The index is -1 when the tail's own transform is not in that renderer's bones.
            Console.WriteLine("  tail " + tail.name + " hangs under " + tail.transform.parent.name + ", DynamicBone root " + tail.m_Root.name
                + ", its bones start at index " + Array.IndexOf(bones, tail.transform));
        }
        Console.WriteLine("  " + bones.Length + " bones: " + string.Join(" ", bones.Select(bone => bone.name)));
        // Each Apply replaces baseRendererInfos with a copy of the skin's rendererInfos, so this
        // counts what the last skin set.
        Console.WriteLine("  " + model.GetComponent<CharacterModel>().baseRendererInfos.Length + " renderer infos");
    }
}
