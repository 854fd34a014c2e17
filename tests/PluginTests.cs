/*
 * Tests the plug-in against the stubs. Each test builds a MageBody, and Run writes the config
 * file, captures the console and replaces the catalog's Availability. Run then starts the plug-in
 * and sets the catalog to that one body, returning what was logged. The assertions read
 * BodyCatalog.skins, a Language loaded afterwards, and the config file.
 */
using RoR2;
using UnityEngine;
using WarlockArtificer;
using Xunit;

public class PluginTests
{
    private const string Token = "BRIBEFEN_SKIN_WARLOCKSKINDEFINITION_NAME";
    private const string ConfigPath = "BepInEx/config/com.Bribefen.WarlockArtificer.cfg";

    /// <summary>
    /// rendererCount keeps the first N of the six parts. For example, MageBody(4) keeps Mask,
    /// Staff, MageMesh and Gloves and drops Collar and MageCapeMesh.
    /// </summary>
    private static GameObject MageBody(int rendererCount = 6)
    {
        var body = new GameObject("MageBody");
        var model = new GameObject("mdlMage");
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = "Default" } };
        foreach (var name in new[] { "Mask", "Staff", "MageMesh", "Gloves", "Collar", "MageCapeMesh" }.Take(rendererCount))
        {
            var part = new GameObject(name);
            part.AddComponent<Renderer>();
            part.transform.SetParent(model.transform);
        }
        return body;
    }

    // Starts the plug-in as the host does and returns what it printed.
    private static string Run(GameObject body, string config = "[WarlockSkinDefinition]\nEnabled = true")
    {
        Directory.CreateDirectory("BepInEx/config");
        // Deleting the file first makes each run start from the given config. A null config leaves
        // no file, so ConfigFile.Bind writes the default.
        File.Delete(ConfigPath);
        if (config != null)
        {
            File.WriteAllText(ConfigPath, config);
        }
        var output = new StringWriter();
        // ManualLogSource writes with Console.WriteLine, so the plug-in's warnings and errors land
        // in this writer.
        Console.SetOut(output);
        // The previous run already made the old Availability available, so it would run new
        // callbacks at once. A fresh one queues them until SetBodyPrefabs below.
        BodyCatalog.availability = new Availability();
        var host = new GameObject("host");
        host.AddComponent<WarlockArtificerPlugin>();
        host.SendMessage("Start");
        BodyCatalog.SetBodyPrefabs(new[] { body });
        return output.ToString();
    }

    /// <summary>
    /// Run puts only one body in the catalog, so this flattens that body's skins.
    /// </summary>
    private static IEnumerable<string> SkinNames() => BodyCatalog.skins.SelectMany(s => s).Select(s => s.name);

    [Fact]
    public void StartAddsWarlockSkinToMageBody()
    {
        var body = MageBody();
        Run(body);

        var skins = BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)];
        // The catalog entry and the controller's skins must be the same array object.
        Assert.Same(body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins, skins);
        Assert.Equal(new[] { "Default", "WarlockSkinDefinition" }, skins.Select(s => s.name));
        var skin = skins[1];
        Assert.Equal(new[] { "Mask", "Staff", "Gloves", "Collar" }, skin.gameObjectActivations.Where(a => !a.shouldActivate).Select(a => a.gameObject.name));
        Assert.Equal(new[] { "MageMesh", "MageCapeMesh" }, skin.rendererInfos.Select(i => i.renderer.name));
        Assert.All(skin.rendererInfos, i => Assert.Equal("New Material RoR2/Base/Shaders/HGStandard.shader", i.defaultMaterial.name + " " + i.defaultMaterial.shader.name));
        Assert.Equal(new[] { "MageMesh body", "MageCapeMesh skirt" }, skin.meshReplacements.Select(m => m.renderer.name + " " + m.mesh.name));
        // SkinDef's own Awake is back once the skin is made: a blank SkinDef fails as in the game.
        Assert.Throws<NullReferenceException>(() => ScriptableObject.CreateInstance<SkinDef>());
    }

    [Fact]
    public void LoadingStringsNamesTheSkinWarlock()
    {
        Run(MageBody());
        var language = new Language(new Dictionary<string, string> { [Token] = "Other" });
        language.LoadStrings();
        Assert.Equal("Warlock", language.GetStringByToken(Token));
    }

    [Fact]
    public void SettingTurnsTheSkinOffAndIsWrittenWhenMissing()
    {
        Run(MageBody(), "[WarlockSkinDefinition]\nEnabled = false");
        Assert.Equal(new[] { "Default" }, SkinNames());

        Run(MageBody(), null);
        // Bind writes the default with "{key} = {defaultValue}", and a bool formats as True. That
        // is why the test expects "True", although the configs written above use "true".
        Assert.Contains("[WarlockSkinDefinition]\nEnabled = True", File.ReadAllText(ConfigPath));
        Assert.Contains("WarlockSkinDefinition", SkinNames());
    }

    [Fact]
    public void MissingPartsAreReportedAndSkinsStayAsTheyWere()
    {
        var noModelLocator = new GameObject("MageBody");
        var noSkinController = new GameObject("MageBody");
        noSkinController.AddComponent<ModelLocator>().modelTransform = new GameObject("mdlMage").transform;
        Assert.Contains("\"MageBody\" doesn't exist", Run(new GameObject("CommandoBody")));
        Assert.Contains("doesn't have \"ModelLocator\"", Run(noModelLocator));
        Assert.Contains("doesn't have \"ModelSkinController\"", Run(noSkinController));
        // None of these three bodies reaches a ModelSkinController. SetBodyPrefabs therefore
        // stores an empty array for each through its ?? fallback.
        Assert.Empty(SkinNames());

        var output = Run(MageBody(4));
        Assert.Contains("Field causing issue: Game Object Activations", output);
        // With only four parts the plug-in logs an error, and the body keeps just its default
        // skin.
        Assert.Equal(new[] { "Default" }, SkinNames());
    }
}
