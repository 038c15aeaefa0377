/*
 * Loads UI textures and sprites by building a path from a name, an id, a clan flag or the current
 * screen size. Resources-based loaders return null when no asset of the requested type exists at
 * that path. Most methods join a fixed prefix with a raw or lowercased name. The nested
 * PathBuilder assembles the splash paths, and some of those insert a screen-ratio folder taken
 * from ScreenRatio. Ability icons come from SpriteSheetRepository, which is searched in one sheet
 * and then a second. Two loaders call Resources.UnloadUnusedAssets before loading a large image.
 */
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;

namespace QuaneRel.Utils
{
    public static class TextureLoader
    {
        /// <summary>
        /// Despite the method name, the path is built from the numeric id, so heroId 3 gives
        /// "UI/weapons/attack_hero_id_3".
        /// </summary>
        public static Texture2D LoadWeaponTextureByHeroName(int heroId)
        {
            return Resources.Load("UI/weapons/attack_hero_id_" + heroId, typeof (Texture2D)) as Texture2D;
        }

        public static Texture2D LoadWeaponIndicatorTextureByHeroName(string heroName)
        {
            // The name is lowercased before it is joined into the path, so a null heroName throws
            // here instead of returning null.
            return Resources.Load("UI/weapon_indicators/NonRetina/" + heroName.ToLower() + "_weapon_indicator", typeof(Texture2D)) as Texture2D;
        }

        public static Texture2D LoadWarriorTextureByHeroName(string heroName)
        {
            return
                Resources.Load("UI/warriors/" + heroName.ToLower() + "_splash", typeof (Texture2D)) as Texture2D;
        }

        public static Sprite LoadAbilitySpriteByHeroName(string className, string abilityName)
        {
            // The key is "class_ability" in lower case, so "Mage" and "Fireball" look up
            // "mage_fireball". The tier 1/2 sheet is searched first, and the tier 3 sheet is
            // searched only if that returns null.
            var sprite = SpriteSheetRepository.Instance.GetSpriteByName(className.ToLower() + "_" + abilityName.ToLower(),
                "UI/ability_icons/abilities_tier_1_tier2");
            if (sprite != null)
            {
                return sprite;
            }

            sprite = SpriteSheetRepository.Instance.GetSpriteByName(className.ToLower() + "_" + abilityName.ToLower(),
                "UI/ability_icons/abilities_tier_3");

            // Whatever the second lookup gives is returned, so a null result means neither sheet
            // holds the key.
            return sprite;
        }

        public static Texture2D LoadIapTextureById(string id)
        {
            // This shares its folder with LoadChallengeTextureByName, so IAP ids and challenge
            // names resolve against the same set of files.
            return Resources.Load("UI/iap_packs/NonRetina/" + id, typeof(Texture2D)) as Texture2D;
        }

        public static Sprite LoadMapSplashByName(string name)
        {
            // The asset is loaded as a Sprite, not a Texture2D, from the folder for the current
            // screen ratio, giving "UI/splashes/Variants/<ratio>/map_<name>".
            return Resources.Load(PathBuilder.MapSplashScreen(name), typeof (Sprite)) as Sprite;
        }

        public static Texture2D LoadTutorialSplashNew()
        {
            // Unlike LoadTutorialSplash, this path has no resolution folder: it is always
            // "UI/splashes/tutorial_splash".
            var path = PathBuilder.TutorialSplashScreen();
            return Resources.Load(path, typeof(Texture2D)) as Texture2D;
        }

        public static T LoadLeagueTextureByName<T>(string name, bool clan) where T : Object
        {
            // The clan flag only chooses the folder and file prefix. T sets the asset type that is
            // requested, and a mismatch yields null.
            if (!clan)
            {
                return Resources.Load("UI/leagues/users/league_" + name, typeof (T)) as T;
            }

            return Resources.Load("UI/leagues/clans/clan_league_" + name, typeof (T)) as T;
        }

        public static Texture2D LoadOrdenBlazonByName(string name)
        {
            return Resources.Load("UI/orden_blazon/NonRetina/orden_blazon_" + name, typeof(Texture2D)) as Texture2D;
        }
        
        public static Texture2D LoadBuffTextureByName(string buffName)
        {
            return Resources.Load("UI/buff_icons/NonRetina/Buffs_" + buffName, typeof (Texture2D)) as Texture2D;
        }

        public static Texture2D LoadChallengeTextureByName(string name)
        {
            return Resources.Load("UI/iap_packs/NonRetina/" + name, typeof(Texture2D)) as Texture2D;
        }

        public static Texture2D LoadSplash()
        {
            var path = PathBuilder.SplashScreen();
            return Resources.Load(path, typeof(Texture2D)) as Texture2D;
        }

        public static Texture2D LoadTutorialSplash()
        {
            // Only exact pixel sizes in landscape match a variant folder. Any other size,
            // including 640x960 in portrait, falls through to the last folder.
            if (Screen.width == 960 && Screen.height == 640)
            {
                return Resources.Load("UI/splashes/Variants/iphone4/tutorial_splash", typeof (Texture2D)) as Texture2D;
            }
            if (Screen.width == 1136 && Screen.height == 640)
            {
                return Resources.Load("UI/splashes/Variants/iphone5/tutorial_splash", typeof (Texture2D)) as Texture2D;
            }
            if (Screen.width == 1334 && Screen.height == 750)
            {
                return Resources.Load("UI/splashes/Variants/iphone6/tutorial_splash", typeof (Texture2D)) as Texture2D;
            }
            if (Screen.width == 1920 && Screen.height == 1080)
            {
                return Resources.Load("UI/splashes/Variants/iphone6s/tutorial_splash", typeof(Texture2D)) as Texture2D;
            }
            if (Screen.width == 1024 && Screen.height == 768)
            {
                return Resources.Load("UI/splashes/Variants/ipad/tutorial_splash", typeof (Texture2D)) as Texture2D;
            }
            if (Screen.width == 2732 && Screen.height == 2048)
            {
                return Resources.Load("UI/splashes/Variants/ipad_pro/tutorial_splash", typeof(Texture2D)) as Texture2D;
            }
            // This is the fallback for every size not listed above.
            return Resources.Load("UI/splashes/Variants/ipad_retina/tutorial_splash", typeof (Texture2D)) as Texture2D;
        }

        public static Sprite LoadiPhoneZalrizoLogo()
        {
            // Only 960x640 gets the iphone4 logo. Every other size uses the iphone6s logo.
            if (Screen.width == 960 && Screen.height == 640)
            {
                return Resources.Load("UI/splashes/Variants/iphone4/zalrizo_logo", typeof (Sprite)) as Sprite;
            }
            return Resources.Load("UI/splashes/Variants/iphone6s/zalrizo_logo", typeof (Sprite)) as Sprite;
        }

        public static Sprite LoadiPadZalrizoLogo()
        {
            // The path is fixed and does not depend on the screen size.
            return Resources.Load("UI/splashes/Variants/ipad_pro/zalrizo_logo", typeof (Sprite)) as Sprite;
        }

        public static Sprite LoadZalrizoLogo()
        {
            // This uses the same size table and fallback as LoadTutorialSplash, with the logo file
            // in place of the tutorial splash.
            if (Screen.width == 960 && Screen.height == 640)
            {
                return Resources.Load("UI/splashes/Variants/iphone4/zalrizo_logo", typeof (Sprite)) as Sprite;
            }
            if (Screen.width == 1136 && Screen.height == 640)
            {
                return Resources.Load("UI/splashes/Variants/iphone5/zalrizo_logo", typeof (Sprite)) as Sprite;
            }
            if (Screen.width == 1334 && Screen.height == 750)
            {
                return Resources.Load("UI/splashes/Variants/iphone6/zalrizo_logo", typeof (Sprite)) as Sprite;
            }
            if (Screen.width == 1920 && Screen.height == 1080)
            {
                return Resources.Load("UI/splashes/Variants/iphone6s/zalrizo_logo", typeof(Sprite)) as Sprite;
            }
            if (Screen.width == 1024 && Screen.height == 768)
            {
                return Resources.Load("UI/splashes/Variants/ipad/zalrizo_logo", typeof (Sprite)) as Sprite;
            }
            if (Screen.width == 2732 && Screen.height == 2048)
            {
                return Resources.Load("UI/splashes/Variants/ipad_pro/zalrizo_logo", typeof (Sprite)) as Sprite;
            }
            return Resources.Load("UI/splashes/Variants/ipad_retina/zalrizo_logo", typeof (Sprite)) as Sprite;
        }
        
        public static Sprite LoadHeroBigSprite(int classId)
        {
            // The call starts freeing assets that nothing references before the large icon is
            // loaded. The returned operation is not awaited.
            Resources.UnloadUnusedAssets();

            // SystemInfo.systemMemorySize is in megabytes. At 900 or below the SD folder is used,
            // so 1024 with classId 4 gives "UI/heroes_big_icons/HD/hero_big_icon_id4".
            var path = SystemInfo.systemMemorySize <= 900
                ? "UI/heroes_big_icons/SD/hero_big_icon_id" + classId
                : "UI/heroes_big_icons/HD/hero_big_icon_id" + classId;

            return Resources.Load<Sprite>(path);
        }

        /// <summary>
        /// Получение иконки способности по информации о классе
        /// </summary>
        /// <param name="ability">Способность</param>
        public static Sprite GetAbilityIcon(Ability ability)
        {
            // This is the same two-sheet lookup as LoadAbilitySpriteByHeroName, but the names are
            // read from the ability and its Class, so a null Class throws.
            var className = ability.Class.Name.ToLower();
            var abilityName = ability.Name.ToLower();

            var sprite = SpriteSheetRepository.Instance.GetSpriteByName(className + "_" + abilityName,
               "UI/ability_icons/abilities_tier_1_tier2");
            if (sprite == null)
            {
                sprite = SpriteSheetRepository.Instance.GetSpriteByName(className + "_" + abilityName,
                    "UI/ability_icons/abilities_tier_3");
            }

            return sprite;
        }

        #region New versions
        
        public static Texture2D LoadMatchRewardSplash(string warrior)
        {
            // As in LoadHeroBigSprite, unused assets are released before a full-screen texture is
            // loaded.
            Resources.UnloadUnusedAssets();

            var path = PathBuilder.MatchRewardSplash(warrior.ToLower());

            var texture = Resources.Load<Texture2D>(path);

            // The log line is written whether or not the load found a texture.
            Debug.LogFormat("[TextureLoader] LoadMatchRewardSplash - OK, warrior name: {0}", warrior);
            return texture;
        }

        /// <summary>
        /// Builds Resources paths by joining folder constants with the char separator. Adding a
        /// string and a char yields a string, so each result looks like "UI/splashes/...".
        /// </summary>
        static class PathBuilder
        {
            const char SEPARATOR = '/';
            const string UI_FOLDER = "UI";
            const string COMMON_FOLDER = "common";
            const string SPLASHES_FOLDER = "splashes";
            const string VARIANTS_FOLDER = "Variants";
            const string MAP_PREFIX = "map_";
            const string TUTORIAL_SPLASH_NAME = "tutorial_splash";
            const string CHEST_REWARD_FOLDER = "ChestRewardSplash";
            const string SPLASH = "splash";

            public static string MapSplashScreen(string fileName)
            {
                // ScreenRatio.Current is turned into text through its ToString, so its textual
                // value must match a folder name under Variants.
                return UI_FOLDER +
                       SEPARATOR +
                       SPLASHES_FOLDER +
                       SEPARATOR +
                       VARIANTS_FOLDER +
                       SEPARATOR +
                       ScreenRatio.Current +
                       SEPARATOR +
                       MAP_PREFIX +
                       fileName;
            }

            public static string TutorialSplashScreen()
            {
                return UI_FOLDER +
                       SEPARATOR +
                       SPLASHES_FOLDER +
                       SEPARATOR +
                       TUTORIAL_SPLASH_NAME;
            }

            public static string MatchRewardSplash(string warrior)
            {
                // The ratio folder comes from ScreenRatio.CurrentSize rather than Current, giving
                // "UI/splashes/ChestRewardSplash/<size>/<warrior>".
                var ratio = ScreenRatio.CurrentSize.ToString();
                return UI_FOLDER +
                    SEPARATOR +
                    SPLASHES_FOLDER +
                    SEPARATOR +
                    CHEST_REWARD_FOLDER +
                    SEPARATOR +
                    ratio +
                    SEPARATOR +
                    warrior;
            }

            public static string SplashScreen()
            {
                // The result is always "UI/splashes/splash".
                return UI_FOLDER +
                 SEPARATOR +
                 SPLASHES_FOLDER +
                 SEPARATOR +
                 SPLASH;
            }
        }

        #endregion
    }
}
