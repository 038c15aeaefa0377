/*
 * Maps each guild rank to a set of permission flags. The private LevelPermissions enum repeats
 * every Level name with its flag combination, and LevelToPermissionsMask pairs the two enums by
 * name when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneRel.Common;

namespace QuaneRel.Db.Model.Entities
{
    public static class GuildPromotion
    {
        public enum Level
        {
            None = default(int),
            Admin,
            Legend,
            Promoter,
            Inviter,
            Veteran,
            Lowest
        }

        /// <summary>
        /// Each name here must match a Level name exactly; a Level without a counterpart makes
        /// Enum.Parse throw while the static table is built. The values are Admin 31 (equal to
        /// All), Legend 29, Promoter 24, Inviter and Veteran 16, and Lowest 1.
        /// </summary>
        [Flags]
        enum LevelPermissions
        {
            None = Permissions.None,
            Admin = Permissions.AdministrationAdvanced | Permissions.Promoting | Permissions.Inviting | Permissions.User | Permissions.OwnerChange,
            Legend = Permissions.AdministrationAdvanced | Permissions.Promoting | Permissions.Inviting | Permissions.User,
            Promoter = Permissions.Promoting | Permissions.Inviting,
            Inviter = Permissions.Inviting,
            Veteran = Permissions.Inviting,
            Lowest = Permissions.User
        }
        [Flags]
        public enum Permissions
        {
            /// <summary>
            /// Each flag is a separate bit, so masks combine with | and are tested with &amp;.
            /// </summary>
            None = default(int),
            User = 1,
            OwnerChange = 2,
            AdministrationAdvanced = 4,
            Promoting = 8,
            Inviting = 16,
            All = Promoting | Inviting | User | OwnerChange | AdministrationAdvanced//31
        }
        /// <summary>
        /// A read-only table built by name: for Legend, Enum.Parse yields LevelPermissions.Legend,
        /// which is cast through int to Permissions with value 29.
        /// </summary>
        public static readonly IDictionary<Level, Permissions> LevelToPermissionsMask = new ReadOnlyDictionary<Level, Permissions>(Enum.GetNames(typeof(Level)).Select(name => new
        {
            Key = (Level)Enum.Parse(typeof(Level), name),
            Permissions = (Permissions)(int)Enum.Parse(typeof(LevelPermissions), name)
        }).ToDictionary(x => x.Key, x => x.Permissions));
    }
}
