// What the game's scenes and Resources prefabs hold that its code reads, registered with the engine stand-in; art stays blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Match.TextCallbacks;
using QuaneRel.Abilities;
using QuaneRel.Databases.Base;
using QuaneRel.Databases.TalentsEffects;
using QuaneRel.InGame.Lootable;
using QuaneRel.Pools;
using Tutorial.Match;
using UI.Match.Hud.Crosshair;
using UI.Match.Hud.Crosshair.Sight;
using UI.Match.Hud.Trackers;
using UnityClient.AbilitySystem;
using UnityClient.GameMatch.FlagSystem;
using UnityClient.TutorialSystem.Tutorial;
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
            // the clans' badge parts: a frame with its two patterns, an ornament and a blazon
            foreach (var part in new[] { "frame1", "pattern1_shape1", "pattern1_shape2", "ornament1", "blazon1" })
            {
                EngineHost.AddResource("UI/OrdenBadges/badges_part1/" + part, new Sprite { name = part });
            }
            var badges = ScriptableObject.CreateInstance<BadgesRepository>();
            badges.Colors = new List<Color> { Color.white, Color.red };
            EngineHost.AddResource("UI/OrdenBadges/BadgesRepo", badges);
            // the game's data files, shipped in its Resources folder: each a text asset under its path there
            var resources = GameResources();
            foreach (var file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
            {
                EngineHost.AddResource(Path.ChangeExtension(Path.GetRelativePath(resources, file), null).Replace('\\', '/'), new TextAsset(File.ReadAllText(file)));
            }
            // the flags sheet: a blank flag for each country the game lists
            foreach (var country in Language.GetCountries())
            {
                EngineHost.AddResource("flags2.0/" + country.code.ToLower(), new Sprite { name = country.code.ToLower() });
            }
            foreach (var hero in HeroNames)
            {
                EngineHost.AddPrefab("GameEntities/IdleHeroes/" + hero + "_menu", IdleHero);
            }
            // the effect a newly chosen hero appears with, one a class id
            for (var classId = 1; classId <= HeroNames.Length; classId++)
            {
                EngineHost.AddPrefab("GameEntities/FX/FX_heroes_appear/hero_id_" + classId + "_appear_vfx",
                    root => Set(root.AddComponent<UnityParticle>(), "_animators", new Animator[0]));
            }
            EngineHost.AddPrefab("GameEntities/FX/Blood_Hit", root => Add<ParticleSystem>(root, "Blood").transform.parent.gameObject.AddComponent<BloodEffect>());
            EngineHost.AddPrefab("GameEntities/Chests/chestBillboard", root => Parts(root.AddComponent<ChestBillboardContainer>()));
            EngineHost.AddPrefab("GameEntities/Chests/ChestSlot", root => Add<ParticleSystem>(root, "ChestEmptyVFX"));
            EngineHost.AddPrefab("GameEntities/Chests/Chest", Chest);
            EngineHost.AddPrefab("Cameras/MatchHeroCamera", MatchHeroCamera);
            EngineHost.AddPrefab("BillboardAnchors", BillboardAnchors);
            EngineHost.AddPrefab("GameEntities/arrow", root => Child(root, "Circle"));
            // the map's loot, each type under the name its pool loads it by
            foreach (var loot in LootPrefabs)
                EngineHost.AddPrefab(loot.Key, root => root.AddComponent<Loot>().Type = loot.Value);
            foreach (var hero in HeroNames)
            {
                EngineHost.AddPrefab("GameEntities/Heroes/" + hero + "_matchNew", MatchHero);
            }
            // the control area's trigger and its ring, both scaled to the area's range
            EngineHost.AddPrefab("GameEntities/CtaGame/ControlAreaCenter", root => { Child(root, "Trigger"); Child(root, "Ring"); });

            EngineHost.AddScene("Intro", () => Add<ZalrizoLogoHandler>(null, "Logo").Image = Add<Image>(null, "LogoImage"));
            EngineHost.AddScene("EntryPoint", EntryPoint);
            EngineHost.AddScene("main", Menu);
            EngineHost.AddScene("LoadingScene", () => Add<LevelLoader>(null, "LevelLoader"));
            EngineHost.AddScene(LevelLoader.LevelForLoad, Map);
            EngineHost.AddScene("Match", Match);
        }

        private static void EntryPoint()
        {
            // the match's notices and the flags' tracker, in the HUD: awake before the entry point, whose kernel makes the HUD's handlers
            var callbacks = Parts(Add<CallbackTransformContainer>(null, "Callbacks"));
            // a few notices: a strike may kill several at once
            for (var i = 0; i < 3; i++)
                Parts(Add<AttackCallbackContainer>(callbacks.AttackCallbackParent.gameObject, "AttackCallback"));
            Parts(callbacks.KillCallbackContainer);
            Add<Text>(callbacks.LootPickupCallbackText.gameObject, "Text");
            var tracker = Parts(Add<CTFFlagTracker>(null, "CTFFlagTracker"));
            var entry = new GameObject("MainEntryPoint");
            entry.AddComponent<DoNotDestroyThis>();
            var main = entry.AddComponent<MainEntryPoint>();
            // the store's billing: connects on the lobby entry and lists the gem products
            entry.AddComponent<IAPTesting>();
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
            View(main.RootContext.gameObject, "FBLoginPopup", "ConnectionContext.FBLoginPopup.Animator");
            View(main.RootContext.gameObject, "UserNamePurchaserPopup", "MenuContext.UserNamePurchaserPopup.Animator");
            View(main.RootContext.gameObject, "FriendRequestPopup", "MenuContext.FriendRequestPopup.Animator");
            View(main.Screens[5].gameObject, "OptionsContext", "Animator");
            View(main.Screens[8].gameObject, "StatContext", "Animator");
            View(main.RootContext.gameObject, "ConnectionLost", "MenuContext.ConnectionLost.Animator");
            View(main.RootContext.gameObject, "CollectChestContent", "MenuContext.ChestScreen.CollectChestContent.ChestAnimator");
            View(main.RootContext.gameObject, "CollectChestCard", "MenuContext.ChestScreen.CollectChestContent.CardAnimator");
            // the clans' badges window, and the league's grid that the league looks up by its panel's name
            View(main.RootContext.gameObject, "BadgeScreen", "MenuContext.BadgeScreen.Animator");
            Add<QuaneRel.UI.Menu.Tables.LeaderboardsGridController>(main.RootContext.gameObject, "Panel - League");
            // the armory: its animator and each armor cell's
            View(main.RootContext.gameObject, "HeroesScreen", "MenuContext.HeroesScreen.Animator");
            var armors = Child(main.RootContext.gameObject, "Armors");
            View(armors, "Armor", "Animator");
            armors.transform.GetChild(0).gameObject.AddComponent<NguiListItemTemplate>().gameObject.SetActive(false);
            armors.AddComponent<NguiItemsSourceBinding>().Path = "MenuContext.HeroesScreen.ArmorsGrid.Armors";
            Add<InputField>(main.RootContext.gameObject, "SearchInput").gameObject.AddComponent<TransformBinding>().Path = "MenuContext.Search.InputTransform";
            var matching = main.Screens[9].gameObject;
            View(matching, "MatchingScreen", "Animator");
            for (var place = 1; place <= 6; place++)
            {
                View(matching, "Player" + place, "MatchingPlayerPlace" + place + ".Animator");
            }
            var top = main.Screens[7].gameObject;
            View(top, "TopScreen", "Animator");
            foreach (var list in new[] { "GlobalScrollRectTransform", "LocalScrollRectTransform" })
            {
                ScrollView(top, list, list);
            }
            var talents = main.Screens[3].gameObject;
            foreach (var list in new[] { "DeckTalents", "CollectionTalents" })
            {
                var items = Child(talents, list);
                Add<NguiListItemTemplate>(items, "Talent").gameObject.SetActive(false);
                items.AddComponent<NguiItemsSourceBinding>().Path = list;
            }
            foreach (var moving in new[] { "ReplacingTalent", "ReplacableTalent" })
            {
                Add<TransformBinding>(talents, moving).Path = "TalentMoveManager." + moving + ".LocalTransform";
            }
            main.Joystick = Add<NGUIJoystick>(entry, "Joystick");
            var hud = main.Screens[2].gameObject;
            callbacks.transform.SetParent(hud.transform, false);
            var crosshair = Add<RectTransform>(hud, "Crosshair").gameObject.AddComponent<ComplexCrosshairHandler>();
            crosshair.InnerSight = Sight<InnerSight>(crosshair.gameObject);
            crosshair.OuterSight = Sight<OuterSight>(crosshair.gameObject);
            crosshair.OuterSight.Parts = new[] { Add<CanvasGroup>(crosshair.OuterSight.gameObject, "Part") };
            crosshair.OuterSight.Parts[0].gameObject.AddComponent<Image>();
            Parts(crosshair);
            Add<UIDamageManager>(hud, "DamageIndicators");
            tracker.transform.SetParent(hud.transform, false);
            View(hud, "Hud", "Animator");
            View(hud, "PauseMenu", "PauseHandler.Animator");
            View(main.RootContext.gameObject, "MatchResults", "MatchContext.MatchResults.Animator");
            foreach (var team in new[] { "MatchResultFriendlyTeamPlayers", "MatchResultOpponentTeamPlayers" })
            {
                var rows = Child(main.RootContext.gameObject, team);
                View(rows, "Player", "Animator");
                rows.transform.GetChild(0).gameObject.AddComponent<NguiListItemTemplate>().gameObject.SetActive(false);
                rows.AddComponent<NguiItemsSourceBinding>().Path = "MatchContext.MatchResults." + team;
            }
            foreach (var vfx in new[] { "WinnerScoreInitVFX", "WinnerScoreConstVFX" })
            {
                var particles = Add<ParticleSystem>(main.RootContext.gameObject, vfx);
                particles.gameObject.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material((Shader)null);
                particles.gameObject.AddComponent<TransformBinding>().Path = "MatchContext.MatchResults." + vfx;
            }

            // the name popup's country list (a scroll view of country cells); the chest reward's flight: the coins' from the chest
            // (short or long) to the coins counter and the talent cards' to the talents counter; the clan profile's members grid
            ScrollView(main.RootContext.gameObject, "CountryList", "MenuContext.CycleCountyLanguagePopup.ScrollRectTransform");
            const string reward = "MenuContext.ChestScreen.ChestRewardAnimationHandler.";
            var coinFly = Add<RectTransform>(main.RootContext.gameObject, "CoinFly").gameObject;
            coinFly.AddComponent<TransformBinding>().Path = reward + "CoinFlyTransform";
            View(coinFly, "Short", reward + "CoinFlyAnimator");
            View(coinFly, "Long", reward + "CoinLongFlyAnimator");
            foreach (var target in new[] { "CoinTarget", "TalentTarget" })
            {
                View(Child(main.RootContext.gameObject, target + "Counter"), target, reward + target + "Animator").AddComponent<TransformBinding>().Path = reward + target;
            }
            Add<RectTransform>(Add<RectTransform>(main.RootContext.gameObject, "OrdenProfile").gameObject, "#OrdenProfileGrid").gameObject.AddComponent<FooterGridLayoutGroup>();

            Add<AudioManager>(null, "AudioManager");
            var assistants = Parts(Add<AssistantHelper>(null, "AssistantHelper")).GetComponentInChildren<AssistantDataBase>();
            var assistant = Add<NguiDataContext>(assistants.gameObject, "Assistant").gameObject;
            Set(assistants, "_assistantPrefab", new List<AssistantPrefabHelper> { new AssistantPrefabHelper { Type = AssistantPrefabType.HorizontalSmall, Prefab = assistant } });
            Set(assistants, "_backlightPrefabs", new List<BacklightPrefabHelper>());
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
            Add<Camera>(null, "camera");
            Add<RectTransform>(null, "CanvasMain");
            Add<MenuUILoader>(null, "MenuUILoader").BlurCameraEffect = blur;
        }

        // the map: the teams' flags at the flag points of its data (team 2 at the spawn, team 1 ten ahead), then the match's start
        private static void Map()
        {
            for (byte team = 1; team <= 2; team++)
            {
                var flag = Child(null, "Flag" + team);
                flag.transform.position = new Vector3(0f, 0f, team == 1 ? 10f : 0f);
                flag.AddComponent<Flag>().Team = team;
            }
            Add<MatchStarter>(null, "MatchStarter");
        }

        private static void Match()
        {
            var ui = Child(null, "MatchUI");
            Child(ui, "BillboardAnchorsRoot");
            var joystick = Add<RectTransform>(ui, "JoystickArea").gameObject.AddComponent<JoystickArea>();
            joystick.dpad = Add<RectTransform>(joystick.gameObject, "DPad");
            joystick.dpad.gameObject.AddComponent<RawImage>();
            joystick.thumb = Add<NGUIJoystick>(joystick.dpad.gameObject, "Thumb");

            // the tutorial's tip (a shade over the screen, the tip's frame with its text, a skip button) and the match tutorial's start
            var tip = Add<RectTransform>(ui, "TutorialTip").gameObject;
            tip.AddComponent<Image>();
            tip.AddComponent<Animator>();
            Child(tip, "Shade");
            var back = Add<RectTransform>(Add<RectTransform>(Add<RectTransform>(tip, "Tip").gameObject, "Frame").gameObject, "Back").gameObject;
            Child(back, "Icon");
            Add<Text>(Child(back, "Label"), "Text");
            Child(tip, "Button - Skip");
            tip.AddComponent<TutorialTip>();
            Add<MatchTutorialStarter>(ui, "MatchTutorial");
            // on the HUD (made at the start, its context set in the entry point's Awake), once: the joystick's area that the tip
            // points at, bound when it has awoken
            var hud = MainEntryPoint.Instance.Screens[2].gameObject;
            if (hud.transform.Find("JoystickAreaTip") == null)
            {
                Add<RectTransform>(hud, "JoystickAreaTip").gameObject.AddComponent<NguiTipInteractableElementBinding>().Path = "TutorialManager.InteractableJoystickArea";
            }

            var ground = Add<BoxCollider>(null, "Ground");
            ground.center = new Vector3(0f, -0.5f, 0f);
            ground.size = new Vector3(1000f, 1f, 1000f);

            // last: its Awake starts the battle, after its pools' own (they awake in the order made, then go under it)
            var loot = Add<LootPool>(null, "LootPool");
            var throwables = Add<ThrowablePool>(null, "ThrowablePool");
            var buffs = Add<BuffParticlesPool>(null, "BuffParticlesPool");
            var hits = Add<HitParticlesPool>(null, "HitParticlesPool");
            var battle = Add<BattleContainer>(null, "BattleContainer");
            foreach (var pool in new Component[] { loot, throwables, buffs, hits })
                pool.transform.SetParent(battle.transform, false);
            battle.LootPool = loot;
            battle.ThrowablePool = throwables;
            battle.BuffParticlesPool = buffs;
            battle.HitParticlesPool = hits;
            battle.LootPickupPool = Child(battle.gameObject, "LootPickupPool").transform;
            // a pick-up effect of each loot type, its model the first child
            foreach (var type in LootPrefabs.Values)
            {
                var effect = Child(battle.LootPickupPool.gameObject, type.ToString());
                Child(effect, "Model");
                effect.AddComponent<CollectedLoot>().Type = type;
            }
        }

        private static readonly Dictionary<string, LootableObjectType> LootPrefabs = new Dictionary<string, LootableObjectType>
        {
            { "ArmorUp", LootableObjectType.ArmorUp }, { "DodgeUp", LootableObjectType.Dodge }, { "AttackUp", LootableObjectType.AttackUp },
            { "SpeedUp", LootableObjectType.SpeedUp }, { "Coin", LootableObjectType.Coin }, { "Crystal", LootableObjectType.Gold },
            { "Drop", LootableObjectType.Drop }, { "Life", LootableObjectType.Life }, { "Potion", LootableObjectType.Potion },
            { "Trap", LootableObjectType.EarthTrap }, { "Xp", LootableObjectType.ExperiencePoint },
        };

        // a chest in its slot: its animator, the waiting-to-open effect and the skins of each chest type
        private static void Chest(GameObject root)
        {
            root.AddComponent<Animator>();
            Child(root, "FX_Chest_Waitopen");
            Child(Child(root, "chests:atlas_01"), "wooden");
            Child(Child(root, "chests:atlas_02"), "daily");
        }

        // the local hero's camera: a pivot and the camera under it
        private static void MatchHeroCamera(GameObject root)
        {
            var camera = Add<Camera>(root, "Camera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<RPGCamera>();
            camera.gameObject.AddComponent<BlurEffect>();
        }

        // a sight of the crosshair, animated, on the crosshair it returns to
        private static T Sight<T>(GameObject crosshair) where T : BasicSight
        {
            var sight = Add<RectTransform>(crosshair, typeof(T).Name).gameObject;
            sight.AddComponent<Animator>();
            return Parts(sight.AddComponent<T>());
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

        // a hero in a match: its animator with the controller's attack and ability finishing behaviours, the effects and voice audio sources
        private static void MatchHero(GameObject root)
        {
            var animator = root.AddComponent<Animator>();
            animator.GetBehaviour<HeroFinishAttackStateMachine>();
            animator.GetBehaviour<HeroFinishAbilityStateMachine>();
            root.AddComponent<AudioSource>();
            root.AddComponent<AudioSource>();
        }

        // a remote hero's name and health tag; its crown holds the exclamation mark
        private static void BillboardAnchors(GameObject root)
        {
            var tag = root.AddComponent<AnchorsBillboardContainer>();
            tag.Crown = Add<RectTransform>(root, "Crown").gameObject;
            tag.Crown.AddComponent<Image>();
            Add<RectTransform>(tag.Crown, "Exclamation").gameObject.AddComponent<Text>();
            Parts(tag);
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
        private static GameObject View(GameObject parent, string name, string animatorPath)
        {
            var view = Add<Animator>(parent, name);
            view.gameObject.AddComponent<AnimatorBinding>().Path = animatorPath;
            return view.gameObject;
        }

        // a scroll view of cells whose transform the context's list reads
        private static void ScrollView(GameObject parent, string name, string path)
        {
            var scroll = Add<ScrollRectAdvanced>(parent, name);
            scroll.gameObject.AddComponent<TransformBinding>().Path = path;
            scroll.content = Add<RectTransform>(scroll.gameObject, "Content");
            scroll.cellPrefab = Add<RectTransform>(scroll.gameObject, "Cell").gameObject;
        }

        // 002's Resources folder, in the source tree the program runs from
        private static string GameResources()
        {
            for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent)
            {
                var resources = Path.Combine(folder.FullName, "Assembly-CSharp", "Resources");
                if (Directory.Exists(resources))
                {
                    return resources;
                }
            }
            throw new DirectoryNotFoundException("Assembly-CSharp/Resources");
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
