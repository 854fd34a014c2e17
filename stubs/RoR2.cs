// Stand-in for the game's classes that the plug-in uses: the body catalog, the language, the
// model's components and the skin definition. The host sets the bodies and loads languages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class Availability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        internal void MakeAvailable()
        {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public static Availability availability = new Availability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

        /// <summary>
        /// The host's call: sets the bodies, takes each body's skins from its model's
        /// ModelSkinController and makes the catalog available.
        /// </summary>
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(b => b.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
            availability.MakeAvailable();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(b => b.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    /// <summary>
    /// The game's BodyIndex has a None member equal to -1, but this stub declares none. A body that
    /// FindBodyIndex cannot find still gives -1, from Array.IndexOf.
    /// </summary>
    public enum BodyIndex
    {
    }

    public class Language
    {
        private readonly Dictionary<string, string> ownStrings;
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public Language(Dictionary<string, string> ownStrings)
        {
            this.ownStrings = ownStrings;
        }

        public void LoadStrings() => HookEndpointManager.Invoke(MethodBase.GetCurrentMethod(), self =>
        {
            foreach (var pair in self.ownStrings)
            {
                self.strings[pair.Key] = pair.Value;
            }
        }, this);

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public string GetStringByToken(string token) => strings.TryGetValue(token, out var value) ? value : token;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
    }

    public class UnlockableDef : ScriptableObject { }

    /// <summary>
    /// The game's CharacterModel is a MonoBehaviour on the model. In this stub it is a plain class
    /// that only holds the RendererInfo struct.
    /// </summary>
    public class CharacterModel
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        private Renderer[] bakedRenderers;

        // Bakes the skin from its fields; on a blank SkinDef (rootObject null) it fails, as the game's does.
        private void Awake() => HookEndpointManager.Invoke(MethodBase.GetCurrentMethod(), self => self.bakedRenderers = self.rootObject.GetComponentsInChildren<Renderer>(true), this);

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct MeshReplacement
        {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement { }

        public struct ProjectileGhostReplacement { }
    }
}
