/*
 * Adds one extra skin to the game's "MageBody" character from an asset bundle embedded in the
 * assembly. Start loads that bundle first, because every later step reads from it. It then swaps
 * the game's shader onto a bundle material, hooks language loading to supply the skin's display
 * name, and waits for the body catalog. Once the catalog is ready, a SkinDef is built with
 * SkinDef.Awake hooked out and appended both to the model's skin controller and to the catalog's
 * per-body skin list. Each field is set through TryCatchThrow so a failure is logged under that
 * field's label.
 */
using BepInEx;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace WarlockArtificer
{
    [BepInPlugin("com.Bribefen.WarlockArtificer", "Warlock Artificer", "0.9.1")]
    public class WarlockArtificerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Filled in Start and read by every later load of the icon, material and meshes.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Collects each bundle material that has been given the game's shader.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        internal static WarlockArtificerPlugin Instance { get; private set; }
        /// <summary>
        /// Yields null until Start has set Instance.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Its message carries the label of the skin field that failed, and the real cause is kept
        /// as the inner exception.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }

        private void Start()
        {
            Instance = this;
            // The bundle must be loaded here, before ReplaceShaders and the catalog callback read
            // from assetBundle.
            using (var resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("WarlockArtificer.eggyfywarlockartificer"))
            {
                assetBundle = AssetBundle.LoadFromStream(resourceStream);
            }
            // Runs BodyCatalogInit once the body catalog is ready, so FindBodyPrefab and
            // BodyCatalog.skins can be used.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Wraps Language.LoadStrings so that LanguageLoadStrings runs in its place with the
            // original passed in as orig.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));
            ReplaceShaders();
        }
        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
            "Assets/warlock/New Material.mat");
        }
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the addressable shader is loaded, so the material
            // below gets a ready shader.
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (var materialPath in materialPaths)
            {
                var material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;
                materialsWithRoRShader.Add(material);
            }
        }
        /// <summary>
        /// Calls the original loader first, so the skin's name token is set after the language's
        /// own strings have loaded.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);
            self.SetStringByToken("BRIBEFEN_SKIN_WARLOCKSKINDEFINITION_NAME", "Warlock");
        }


        #region Creating skin
        /// <summary>
        /// Never calls orig, so the original SkinDef.Awake body is skipped while this hook is in
        /// place.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self) { }
        /// <summary>
        /// ScriptableObject.CreateInstance runs Awake, so the no-op hook covers the SkinDef created
        /// inside AddMageBodyWarlockSkinDefinitionSkin. Removing it afterwards restores the normal
        /// Awake for SkinDefs created later.
        /// </summary>
        private static void BodyCatalogInit()
        {
            var skinDefinitionAwake = typeof(SkinDef).GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            HookEndpointManager.Add(skinDefinitionAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));

            AddMageBodyWarlockSkinDefinitionSkin();

            HookEndpointManager.Remove(skinDefinitionAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }
        private static void AddMageBodyWarlockSkinDefinitionSkin()
        {
            // Creates the config entry with a default of true; when it is false, no skin is added.
            var option = Instance.Config.Bind("WarlockSkinDefinition", "Enabled", true);
            if (!option.Value) return;
            var bodyPrefabName = "MageBody";
            var skinDefinitionName = "WarlockSkinDefinition";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyPrefabName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefinitionName}\" skin because \"{bodyPrefabName}\" doesn't exist");
                    return;
                }
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefinitionName}\" skin to \"{bodyPrefabName}\" because it doesn't have \"{nameof(ModelLocator)}\" component");
                    return;
                }
                var modelObject = modelLocator.modelTransform.gameObject;
                var modelSkinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefinitionName}\" skin to \"{bodyPrefabName}\" because it doesn't have \"{nameof(ModelSkinController)}\" component");
                    return;
                }


                // Passing true includes inactive renderers, so the fixed indexes used below depend
                // on the full child order of the model.
                var renderers = modelObject.GetComponentsInChildren<Renderer>(true);
                var skin = ScriptableObject.CreateInstance<SkinDef>();


                //THE SKIN DEFINITION DATA

                //Icon
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\WarlockArtificer\Icons\WarlockSkinDefinitionIcon.png"));
                //Name
                skin.name = skinDefinitionName;
                //Token
                skin.nameToken = "BRIBEFEN_SKIN_WARLOCKSKINDEFINITION_NAME";
                //Root Object
                skin.rootObject = modelObject;
                TryCatchThrow("Base Skins", () => skin.baseSkins = Array.Empty<SkinDef>());
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
                // Hides renderers 0, 1, 3 and 4 by index, leaving index 2 untouched. With fewer
                // than five renderers, the IndexOutOfRangeException is reported under "Game Object
                // Activations".
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new[]
                {
                    //Hiding mask
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[0].gameObject,
                        shouldActivate = false
                    },
                    //Hiding staff
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[1].gameObject,
                        shouldActivate = false
                    },
                    //Hiding gloves
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[3].gameObject,
                        shouldActivate = false
                    },
                    //Hiding (weirdly attached) one collar of cape
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = renderers[4].gameObject,
                        shouldActivate = false
                    },
                });
                // Both entries use the same bundle material and pick renderers by name. If no
                // renderer has that name, First throws, and the failure is reported under
                // "Renderer Infos".
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/warlock/New Material.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers.First(r => r.name == "MageMesh"),
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/warlock/New Material.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers.First(r => r.name == "MageCapeMesh"),
                    },
                });
                // Swaps the meshes on the same two renderers named in Renderer Infos.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\WarlockArtificer\Meshes\body.mesh"),
                        renderer = renderers.First(r => r.name == "MageMesh"),
                    },
                    new SkinDef.MeshReplacement
                    {
                       mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\WarlockArtificer\Meshes\skirt.mesh"),
                       renderer = renderers.First(r => r.name == "MageCapeMesh"),
                    },
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                //adding the skin
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                // Replaces the catalog entry for this body with the enlarged array, so the catalog
                // lists the new skin too.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (FieldException ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinDefinitionName}\" skin to \"{bodyPrefabName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
                InstanceLogger.LogError(ex.InnerException);
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinDefinitionName}\" skin to \"{bodyPrefabName}\"");
                InstanceLogger.LogError(ex);
            }

        }

        /// <summary>
        /// Runs one field assignment; a null action does nothing. Any exception is rethrown as a
        /// FieldException carrying the label, which the outer catch in
        /// AddMageBodyWarlockSkinDefinitionSkin logs.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                throw new FieldException(message, ex);
            }
        }
        #endregion
    }
}
