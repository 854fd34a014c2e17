// The example host does the part of BepInEx and the game: it builds MageBody, starts the plug-in as
// the engine does, sets the body catalog, loads a language and prints MageBody's skins.
using RoR2;
using UnityEngine;
using WarlockArtificer;

// Builds a MageBody whose model has a ModelSkinController holding one default skin and six child
// parts with renderers. It starts the plug-in before setting the body catalog, so any callback
// given to BodyCatalog.availability.CallWhenAvailable waits and then runs inside SetBodyPrefabs.
// After loading a language, it prints each MageBody skin.
var mageBody = new GameObject("MageBody");
var model = new GameObject("mdlMage");
mageBody.AddComponent<ModelLocator>().modelTransform = model.transform;
model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = "skinMageDefault", nameToken = "MAGE_DEFAULT_SKIN" } };
foreach (var partName in new[] { "MageMask", "MageStaff", "MageMesh", "MageGloves", "MageCapeCollar", "MageCapeMesh" })
{
    var part = new GameObject(partName);
    part.AddComponent<Renderer>();
    part.transform.SetParent(model.transform);
}

var pluginObject = new GameObject("BepInEx_Manager");
pluginObject.AddComponent<WarlockArtificerPlugin>();
pluginObject.SendMessage("Start");
BodyCatalog.SetBodyPrefabs(new[] { mageBody });
var language = new Language(new Dictionary<string, string>
{
    ["MAGE_DEFAULT_SKIN"] = "Default",
    ["BRIBEFEN_SKIN_WARLOCKSKINDEFINITION_NAME"] = "Language's own name",
});
// LoadStrings copies the dictionary through any hooks added for it, so a hook that runs after the
// copy can overwrite a token's value.
language.LoadStrings();

// The catalog's skins are indexed by the body's position in the array given to SetBodyPrefabs, so
// MageBody is at 0 here.
foreach (var skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(mageBody)])
{
    Console.WriteLine($"{skin.name} \"{language.GetStringByToken(skin.nameToken)}\"");
    Console.WriteLine($"  hides: {string.Join(", ", skin.gameObjectActivations.Where(a => !a.shouldActivate).Select(a => a.gameObject.name))}");
    foreach (var info in skin.rendererInfos)
    {
        Console.WriteLine($"  {info.renderer.name}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
    }
    foreach (var replacement in skin.meshReplacements)
    {
        Console.WriteLine($"  {replacement.renderer.name}: mesh {replacement.mesh.name}");
    }
}
