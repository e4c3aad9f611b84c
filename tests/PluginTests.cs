/*
 * Runs the host's StartGame once and keeps its console output, then checks the plug-in's skin on
 * the started Captain. The checks cover the shader its materials get, where the skin is
 * registered, the name it gets from the language strings, and how wearing it adds a tail bone
 * subtree and switching away removes it. The started model is shared, so every test that puts the
 * plug-in's skin on it ends by applying index 0, the host's default skin. This keeps the model
 * bare for whichever test runs next. Edge cases use separate Captains from OtherCaptainModel.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RoR2;
using SkysieCaptain;
using UnityEngine;
using Xunit;

// The plug-in keeps static state and global hooks, so all tests share one start and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    private static readonly GameObject model;
    private static readonly string startOutput;

    /// <summary>
    /// Runs once, before the first test uses the class. The start's output is kept for the checks
    /// on load messages and on the Awake log.
    /// </summary>
    static PluginTests()
    {
        GameObject started = null;
        startOutput = Output(() => started = CaptainHost.StartGame());
        model = started;
    }

    private static ModelSkinController Skins => model.GetComponent<ModelSkinController>();

    private static string Output(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The console is restored even when the action throws, so a failing test does not hide the
        // output of later ones.
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>
    /// Reads the first renderer, CaptainMesh in the host's order, whose bones array takes the
    /// tail's transforms when the skin is worn.
    /// </summary>
    private static string[] BoneNames(GameObject modelObject) =>
        modelObject.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0].bones.Select(bone => bone.name).ToArray();

    /// <summary>
    /// The Captain built here is not in the catalog, so tests apply the plug-in's skin with
    /// SkinDef.Apply directly and undo it with index 0.
    /// </summary>
    private static GameObject OtherCaptainModel() => CaptainHost.BuildCaptainBody().GetComponent<ModelLocator>().modelTransform.gameObject;

    [Fact]
    public void LoadingGivesTheBundlesMaterialsTheGamesShader()
    {
        Assert.DoesNotContain("was not loaded", startOutput);
        Assert.All(SkysieCaptainPlugin.SkinDef.rendererInfos, info => Assert.Equal("Hopoo Games/Deferred/Standard", info.defaultMaterial.shader.name));
    }

    [Fact]
    public void TheSkinIsRegisteredOnCaptainAndInTheCatalog()
    {
        SkinDef skin = SkysieCaptainPlugin.SkinDef;
        // This runs on the bare model, so the renderers are the host's seven in creation order:
        // index 0 is CaptainMesh and index 4 is CaptainGunArmMesh.
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
        Assert.Equal(new[] { "skinCaptainDefault", "SkysieCaptain" }, Skins.skins.Select(s => s.name));
        Assert.Same(Skins.skins, BodyCatalog.skins[0]);
        Assert.Equal(new[] { renderers[0], renderers[4] }, skin.rendererInfos.Select(info => info.renderer));
        Assert.Equal(new[] { "Captain", "CaptainGunArm" }, skin.meshReplacements.Select(replacement => replacement.mesh.name));
        // Indices 1, 2, 3, 5 and 6 are the hat, coat, unused mesh, shoulder and cape, which the
        // skin switches off.
        Assert.Equal(new[] { 1, 2, 3, 5, 6 }.Select(i => renderers[i].gameObject), skin.gameObjectActivations.Where(a => !a.shouldActivate).Select(a => a.gameObject));
        // Awake ran for the host's default skin only, and runs again for skins made afterwards.
        Assert.Single(Regex.Matches(startOutput, "awoke"));
        Assert.Contains("awoke", Output(() => ScriptableObject.CreateInstance<SkinDef>()));
    }

    [Fact]
    public void LoadingStringsNamesTheSkin()
    {
        Language language = new Language();
        language.LoadStrings();
        // The stub's LoadStrings starts from an empty table, so the skin's name must be set during
        // that call.
        Assert.Equal("joe", language.GetLocalizedStringByToken(SkysieCaptainPlugin.SkinDef.nameToken));
    }

    [Fact]
    public void WearingTheSkinAddsTheTailOnce()
    {
        // Index 1 is the plug-in's skin, as the registration test shows.
        Skins.ApplySkin(1);
        DynamicBone tail = Assert.Single(model.GetComponentsInChildren<DynamicBone>(true));
        Assert.Equal("deeznuts", tail.name);
        Assert.Equal("pelvis", tail.transform.parent.name);
        Assert.Equal("TailRoot.001", tail.m_Root.name);
        // The four tail bones are inserted right after thigh.r, the last bone of the pelvis
        // subtree, and before stomach. The eight host bones plus four tail bones give twelve.
        Assert.Equal(new[] { "ROOT", "base", "pelvis", "thigh.l", "calf.l", "thigh.r", "deeznuts", "Tail", "TailRoot.001", "TailRoot.002", "stomach", "chest" }, BoneNames(model));
        CharacterModel.RendererInfo[] infos = model.GetComponent<CharacterModel>().baseRendererInfos;
        // The three infos are the skin's two and the tail's own renderer, which comes last.
        Assert.Equal(3, infos.Length);
        Assert.Same(tail.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0], infos[2].renderer);

        // Wearing the skin again keeps one tail and twelve bones.
        Skins.ApplySkin(1);
        Assert.Single(model.GetComponentsInChildren<DynamicBone>(true));
        Assert.Equal(12, BoneNames(model).Length);
        Skins.ApplySkin(0);
    }

    [Fact]
    public void SwitchingAwayTakesTheTailOffUntilTheSkinIsWornAgain()
    {
        string[] bare = BoneNames(model);
        Skins.ApplySkin(1);
        Skins.ApplySkin(0);
        Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
        Assert.DoesNotContain(model.GetComponentsInChildren<Transform>(true), t => t.name == "deeznuts");
        // The bone names must match the bare list exactly, so the tail's four bones are removed
        // and nothing else moves.
        Assert.Equal(bare, BoneNames(model));

        Skins.ApplySkin(1);
        Assert.Single(model.GetComponentsInChildren<DynamicBone>(true));
        Skins.ApplySkin(0);
    }

    [Fact]
    public void TwoModelsWearingTheSkinEachLoseOnlyTheirOwnTail()
    {
        string[] bare = BoneNames(model);
        GameObject other = OtherCaptainModel();
        Skins.ApplySkin(1);
        SkysieCaptainPlugin.SkinDef.Apply(other);
        Skins.ApplySkin(0);
        Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
        Assert.Equal(bare, BoneNames(model));
        // Switching the shared model back must not touch the tail on the other Captain.
        Assert.Single(other.GetComponentsInChildren<DynamicBone>(true));
        Assert.Equal(12, BoneNames(other).Length);
        other.GetComponent<ModelSkinController>().ApplySkin(0);
    }

    [Fact]
    public void WhenNothingFollowsThePelvisSubtreeTheTailGoesAfterTheLastBone()
    {
        GameObject other = OtherCaptainModel();
        foreach (SkinnedMeshRenderer renderer in other.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            // Take(6) keeps ROOT through thigh.r and drops stomach and chest, so the pelvis
            // subtree ends the array.
            renderer.bones = renderer.bones.Take(6).ToArray();
        }
        SkysieCaptainPlugin.SkinDef.Apply(other);
        Assert.Equal(new[] { "ROOT", "base", "pelvis", "thigh.l", "calf.l", "thigh.r", "deeznuts", "Tail", "TailRoot.001", "TailRoot.002" }, BoneNames(other));
        other.GetComponent<ModelSkinController>().ApplySkin(0);
    }

    [Fact]
    public void AModelWithoutAPelvisLogsTheErrorAndThrowsNothing()
    {
        GameObject other = OtherCaptainModel();
        // Renaming the pelvis means the skin finds no bone to hang the tail on. Apply must log the
        // error and return without throwing, adding no tail.
        other.GetComponentsInChildren<Transform>(true).First(t => t.name == "pelvis").name = "hips";
        string output = Output(() => SkysieCaptainPlugin.SkinDef.Apply(other));
        Assert.Contains("An error occured while adding accessories to a skin", output);
        Assert.Empty(other.GetComponentsInChildren<DynamicBone>(true));
        other.GetComponent<ModelSkinController>().ApplySkin(0);
    }
}
