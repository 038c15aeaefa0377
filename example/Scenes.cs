// What the game's scenes and Resources prefabs hold that its code reads, registered with the engine stand-in; art stays blank.
using System;
using System.Linq;
using System.Reflection;
using Match.TextCallbacks;
using QuaneRel.Abilities;
using QuaneRel.Databases.Base;
using QuaneRel.Databases.TalentsEffects;
using QuaneRel.Pools;
using UnityClient.AbilitySystem;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    public static class Scenes
    {
        /// <summary>
        /// In the order MainEntryPoint.InitUI sets their contexts.
        /// </summary>
        private static readonly string[] ScreenNames =
        {
            "TierInfoPopup", "BattleInviteScreen", "HudContext", "TalentScreen", "HeroesPickContext", "OptionsContext",
            "SocialBarContext", "TopScreenContext", "StatContext", "MatchingScreenContext"
        };

        /// <summary>
        /// The classes whose menu models the game holds.
        /// </summary>
        private static readonly string[] HeroNames = { "Archer", "Hunter", "Knight", "Mage", "Monk", "Necromancer", "Paladin", "Priest", "Rogue" };

        /// <param name="masterHost">The master server stand-in's "host:port" on this machine.</param>
        public static void Register(string masterHost)
        {
            EngineHost.AddPrefab("InitilizableObjects/NetworkManager", root => root.AddComponent<NetworkManager>().MasterHost = masterHost);
            EngineHost.AddPrefab("InitilizableObjects/AdManager", root => { });
            EngineHost.AddPrefab("InitilizableObjects/Loading", Loading);
            EngineHost.AddResource(Databases.DatabaseProvider.TALENTS_DB, TalentsDatabase());
            // the ads service's bundled remote settings, "key,value" a line: none, the code's defaults hold
            EngineHost.AddResource("fuseconfig", new TextAsset(""));
            foreach (var hero in HeroNames)
            {
                EngineHost.AddPrefab("GameEntities/IdleHeroes/" + hero + "_menu", IdleHero);
            }
            EngineHost.AddPrefab("GameEntities/Chests/chestBillboard", root => Parts(root.AddComponent<ChestBillboardContainer>()));
            EngineHost.AddPrefab("GameEntities/Chests/ChestSlot", root => Add<ParticleSystem>(root, "ChestEmptyVFX"));

            EngineHost.AddScene("Intro", () => Add<ZalrizoLogoHandler>(null, "Logo").Image = Add<Image>(null, "LogoImage"));
            EngineHost.AddScene("EntryPoint", EntryPoint);
            EngineHost.AddScene("main", Menu);
            EngineHost.AddScene("LoadingScene", () => Add<LevelLoader>(null, "LevelLoader"));
            EngineHost.AddScene(LevelLoader.LevelForLoad, () => Add<MatchStarter>(null, "MatchStarter"));
            EngineHost.AddScene("Match", Match);
        }

        private static void EntryPoint()
        {
            var entry = new GameObject("MainEntryPoint");
            entry.AddComponent<DoNotDestroyThis>();
            var main = entry.AddComponent<MainEntryPoint>();
            main.RootContext = Add<NguiDataContext>(entry, "RootContext");
            var windows = Child(main.RootContext.gameObject, "Windows");
            var popups = Child(main.RootContext.gameObject, "Popups");
            foreach (WindowType type in Enum.GetValues(typeof(WindowType)))
            {
                Add<Window>(type <= WindowType.Talents ? windows : popups, type.ToString()).Type = type;
            }
            main.Screens = ScreenNames.Select(name => Add<NguiDataContext>(main.RootContext.gameObject, name)).ToArray();
            View(main.RootContext.gameObject, "DialogPopup", "ConnectionContext.DialogPopup.Animator");
            View(main.RootContext.gameObject, "LoadingBar", "LoadingBar.Animator");
            var matching = main.Screens[9].gameObject;
            View(matching, "MatchingScreen", "Animator");
            for (var place = 1; place <= 6; place++)
            {
                View(matching, "Player" + place, "MatchingPlayerPlace" + place + ".Animator");
            }
            main.Joystick = Add<NGUIJoystick>(entry, "Joystick");

            Add<AudioManager>(null, "AudioManager");
            Parts(Add<AssistantHelper>(null, "AssistantHelper"));
        }

        private static void Menu()
        {
            var rig = Child(null, "MenuCameraRig");
            var camera = Add<Camera>(rig, "MenuCamera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<MenuCamera>();
            var blur = camera.gameObject.AddComponent<BlurEffect>();
            Add<ObserveCamera>(null, "ObserveCamera");
            Add<MenuSpecs>(null, "MenuSpecs");
            Child(null, "ChestsUI");
            Add<MenuUILoader>(null, "MenuUILoader").BlurCameraEffect = blur;
        }

        private static void Match()
        {
            var camera = Add<Camera>(null, "MatchCamera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<RPGCamera>();

            var ui = Child(null, "MatchUI");
            var joystick = Add<JoystickArea>(ui, "JoystickArea");
            joystick.dpad = Add<RectTransform>(joystick.gameObject, "DPad");
            joystick.thumb = Add<NGUIJoystick>(joystick.dpad.gameObject, "Thumb");
            Parts(Add<CallbackTransformContainer>(ui, "Callbacks"));

            // last: its Awake starts the battle
            var battle = Add<BattleContainer>(null, "BattleContainer");
            battle.LootPool = Add<LootPool>(battle.gameObject, "LootPool");
            battle.ThrowablePool = Add<ThrowablePool>(battle.gameObject, "ThrowablePool");
            battle.BuffParticlesPool = Add<BuffParticlesPool>(battle.gameObject, "BuffParticlesPool");
            battle.HitParticlesPool = Add<HitParticlesPool>(battle.gameObject, "HitParticlesPool");
            battle.LootPickupPool = Child(battle.gameObject, "LootPickupPool").transform;
        }

        private static void Loading(GameObject root)
        {
            root.AddComponent<NguiDataContext>();
            Parts(root.AddComponent<LoadingManager>());
        }

        // a hero of the menu: its animator, the body and the elements meshes
        private static void IdleHero(GameObject root)
        {
            root.AddComponent<Animator>();
            Add<SkinnedMeshRenderer>(root, "Body");
            Add<SkinnedMeshRenderer>(root, "Elements");
        }

        private static Database TalentsDatabase()
        {
            var database = ScriptableObject.CreateInstance<Database>();
            Set(database, "_tables", new Object[]
            {
                Table<AnimationFxsTable>(), Table<HeroesFxTable>(), Table<LinkageFxsTable>(), Table<SoundFxTable>(),
                Table<TalentIconsTable>(), Table<VisualFxTable>()
            });
            return database;
        }

        private static Object Table<T>() where T : ScriptableObject, IDatabaseTable
        {
            var table = ScriptableObject.CreateInstance<T>();
            Set(table, "_entities", Array.CreateInstance(table.EntitiesType, 0));
            return table;
        }

        // a view whose animator the context plays
        private static void View(GameObject parent, string name, string animatorPath)
        {
            var view = Add<Animator>(parent, name);
            view.gameObject.AddComponent<AnimatorBinding>().Path = animatorPath;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        private static T Add<T>(GameObject parent, string name) where T : Component
        {
            var go = Child(parent, name);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // the component's serialized parts (objects, texts, animators...), each a child named after its field
        private static T Parts<T>(T component) where T : Component
        {
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var t = field.FieldType;
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), true)) || field.GetValue(component) != null || t.IsAbstract
                        || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                    {
                        continue;
                    }
                    var child = Child(component.gameObject, field.Name);
                    field.SetValue(component, t == typeof(GameObject) ? child : (object)(child.GetComponent(t) ?? child.AddComponent(t)));
                }
            }
            return component;
        }

        // a private serialized field, as the engine fills it from the scene or asset file
        private static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
