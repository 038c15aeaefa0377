/*
 * Builds guild badge visuals from sprites on two sheets, indexed by sprite name when Instance is
 * first used. GetBadgePartByName looks in the first sheet, then the second. GetCustomBadgeContext
 * takes badge data from a static preset when the guild has a preset id, otherwise from its custom
 * data string. It then deserializes that data and wraps it in a context with base, ornament and
 * blazon parts, configured before return. Clear drops the instance and the cached sprites, so the
 * next Instance access reloads both sheets.
 */
using System.Collections.Generic;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient;
using UnityEngine;

namespace QuaneRel.Utils
{
    public class BadgeUtils
    {
        private static BadgeUtils _instance;

        /// <summary>
        /// Keyed by sprite name; Add throws if a sheet holds two sprites with the same name.
        /// </summary>
        private readonly Dictionary<string, Sprite> _badgeParts1 = new Dictionary<string, Sprite>();
        private readonly Dictionary<string, Sprite> _badgeParts2 = new Dictionary<string, Sprite>();

        private readonly BadgeDeserializer _badgeDeserializer = new BadgeDeserializer();

        /// <summary>
        /// Loads both sheets eagerly, so the first Instance access pays the whole loading cost.
        /// </summary>
        private BadgeUtils()
        {
            _badgeParts1.Clear();
            var spritesPart1 = SpriteSheetRepository.Instance.GetAllSpritesFromSheet("UI/OrdenBadges/badges_part1");
            foreach (Sprite textureSprite in spritesPart1)
            {
                _badgeParts1.Add(textureSprite.name, textureSprite);
            }

            _badgeParts2.Clear();
            var spritesPart2 = SpriteSheetRepository.Instance.GetAllSpritesFromSheet("UI/OrdenBadges/badges_part2");
            foreach (Sprite textureSprite in spritesPart2)
            {
                _badgeParts2.Add(textureSprite.name, textureSprite);
            }
        }

        public static BadgeUtils Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BadgeUtils();
                }

                return _instance;
            }
        }

        /// <summary>
        /// A name present in both sheets resolves to the first sheet's sprite; an unknown name
        /// gives null.
        /// </summary>
        public Sprite GetBadgePartByName(string name)
        {
            if (_badgeParts1.ContainsKey(name))
            {
                return _badgeParts1[name];
            }
            else if (_badgeParts2.ContainsKey(name))
            {
                return _badgeParts2[name];
            }

            return null;
        }

        public CustomBadgeContext GetCustomBadgeContext(PublishedInfo guild, INetworkManager networkManager)
        {
            // This default is kept when the guild has neither a preset id nor custom data, and its
            // Data then goes to the deserializer unchanged.
            var badgePresetInfo = new GuildBadgePresetInfo(); 
			if (guild.GuildBadgePresetInfoId.HasValue)
			{
                SimpleLogger.Logger.Log("Get Guild BadgePresetInfoId: " + guild.GuildBadgePresetInfoId, false);

				var badgePresetInfoid = guild.GuildBadgePresetInfoId.Value;
				// A preset id takes precedence over any custom data string.
				badgePresetInfo = networkManager.Client.StaticData.GuildBadgePresets[badgePresetInfoid];
			}
			else
			{
				var badgeCustomData = guild.BadgeCustomData;
				
				if (!string.IsNullOrEmpty(badgeCustomData))
				{
					SimpleLogger.Logger.Log("Get Guild BadgeCustomData: " + badgeCustomData, false);
					// Only Data is filled in; the other preset fields keep their defaults.
					badgePresetInfo.Data = badgeCustomData;
				}
				else
				{
					SimpleLogger.Logger.Log("ERROR: Get Guild BadgeCustomData: EMPTY", false);
				}
			}

			return CreatePresetBadge(badgePresetInfo);
        }

        private CustomBadgeContext CreatePresetBadge(GuildBadgePresetInfo badgePresetInfo)
        {
            var badge = _badgeDeserializer.Deserialize(badgePresetInfo.Data);
            var context = new CustomBadgeContext(badge)
            {
                Base = new BaseContext(),
                Ornament = new OrnamentContext(),
                Blazon = new BlazonContext()
            };

            // Configure runs only after all three part contexts are assigned.
            context.Configure();
            return context;
        }

        public void Clear()
        {
            // Anyone still holding the old instance sees empty lookups that return null.
            _instance = null;
            _badgeParts1.Clear();
            _badgeParts2.Clear();
        }
    }
}
