/*
 * Guild is the stored guild record: its name, join rule, counters, badge and invite sets, and a
 * member set that the thread-safe helpers reach only under a private lock. LockUsers runs a
 * caller's action on the member set while holding that lock. The add, remove, clear, count and
 * id-snapshot helpers are all built on it. PublishedInfo is a value-type snapshot of a guild; it
 * is compared by Id alone and configured in place with static data. Promotion permissions come
 * from the shared GuildPromotion table.
 */
using System;
using System.Linq;
using System.Threading;
using AqlaSerializer;
using Iesi.Collections.Generic;
using QuaneRel.Common;
using QuaneRel.Db.Model.Services;
using System.Globalization;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqla)]
    public class Guild
    {
        /// <summary>
        /// The lock is taken on this private object rather than on the set, so it stays the same
        /// even when the Users property is given a new set.
        /// </summary>
        private readonly object _usersLock = new object();

        public virtual Int32 Id { get; set; }

        public virtual Int32? AdminUserId { get; set; }

        public virtual String Name { get; set; }

        public virtual Int32 UserLeaveCounter { get; set; }

        public virtual Int32 UserJoinCounter { get; set; }

        public virtual Int32 TournamentXP { get; set; }

        public virtual JoinStatus Status { get; set; }

        /// <summary>
        /// Reading or changing this property directly bypasses the lock; LockUsers and the
        /// *Threaded helpers are the guarded path.
        /// </summary>
        protected internal virtual ISet<UserRef> Users { get; set; } = new HashedSet<UserRef>();

        public virtual Int32 XpSum { get; set; }

        /// <summary>
        /// The action runs inside the monitor, and the finally block releases the lock even when
        /// the action throws. A reference to the set kept after the action returns is no longer
        /// guarded.
        /// </summary>
        public virtual void LockUsers(Action<ISet<UserRef>> action)
        {
            var toLock = _usersLock;

            Monitor.Enter(toLock);

            try
            {
                action(Users);
            }
            finally
            {
                Monitor.Exit(toLock);
            }
        }

        /// <summary>
        /// Same as the void overload, but returns the action's result, which is computed while the
        /// lock is held.
        /// </summary>
        public virtual T LockUsers<T>(Func<ISet<UserRef>, T> action)
        {
            var toLock = _usersLock;

            Monitor.Enter(toLock);

            try
            {
                return action(Users);
            }
            finally
            {
                Monitor.Exit(toLock);
            }
        }

        public virtual string Image { get; set; }
        public virtual String Flag { get; set; }
        public virtual String Country { get; set; }

        public virtual ISet<UserRef> UsersRequested { get; set; } = new HashedSet<UserRef>();

        public virtual ISet<GuildInvite> UserInvites { get; set; } = new HashedSet<GuildInvite>();

        public virtual ISet<GuildBadge> Badges { get; set; } = new HashedSet<GuildBadge>();

        public virtual String BadgeCustomData { get; set; }

        public virtual Int32? GuildBadgePresetInfoId { get; set; }

        public virtual String Signature { get; set; }

        public virtual int League { get; set; }

        /// <summary>
        /// Предоставляет доступ к ID всех юзеров.
        /// </summary>
        /// <returns>ID всех юзеров.</returns>
        public virtual int[] GetUsersThreaded()
        {
            // ToArray copies the ids inside the lock, so the returned array is a snapshot that
            // later membership changes don't alter.
            return this.LockUsers(us => us.Select(x => x.Id).ToArray());
        }

        public virtual int UsersCount { get { return this.LockUsers(us => us.Count); } }

        public virtual Boolean AddUserThreaded(User user)
        {
            // Returns the set's Add result, which is false when the user is already a member.
            return this.LockUsers(us => us.Add(user));
        }

        public virtual Boolean RemoveUserThreaded(User user)
        {
            // True only when the user was present and has been removed.
            return this.LockUsers(us => us.Remove(user));
        }

        public virtual void ClearUsersThreaded()
        {
            this.LockUsers(us => us.Clear());
        }

        public virtual GuildPromotion.Permissions GetPromotionPermissionsMask(GuildPromotion.Level level)
        {
            // Reads the shared GuildPromotion table. A Level value that isn't a declared member
            // has no entry, so the dictionary indexer throws KeyNotFoundException.
            return GuildPromotion.LevelToPermissionsMask[level];
        }

        [Serializable]
        [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
        public struct PublishedInfo
        {
            /// <summary>
            /// An Id of 0 marks a default or empty snapshot.
            /// </summary>
            public bool IsValid { get { return Id != default(int); } }
            public int Id { get; set; }
            public String Name { get; set; }
            public String Image { get; set; }

            public String Flag { get; set; }

            public Int32 League { get; set; }

            public String Country { get; set; }

            public int XpSum { get; set; }

            public User.PublishedInfo Admin { get; set; }

            public int AdminId { get { return Admin.Id; } }

            public JoinStatus Status { get; set; }

            public User.PublishedInfo[] Members { get; set; }
            public int UserLeaveCounter { get; set; }
            public int UserJoinCounter { get; set; }
            public int TournamentXP { get; set; }
            /// <summary>
            /// The short form carries no member list; a non-null array, even an empty one, counts
            /// as full.
            /// </summary>
            public bool IsShort { get { return Members == null; } }

            public String Signature { get; set; }


            public String BadgeCustomData { get; set; }
            public Int32? GuildBadgePresetInfoId { get; set; }

            /// <summary>
            /// Admin and each member are copied out, configured and written back, so the configured
            /// state reaches the stored value even for value types; an invalid admin is skipped.
            /// Because PublishedInfo is a struct, calling this on a copy leaves the original
            /// unconfigured.
            /// </summary>
            public void Configure(StaticDataService staticData)
            {
                if (Admin.IsValid)
                {
                    var admin = Admin;
                    admin.Configure(staticData);
                    Admin = admin;
                }

                if (Members != null)
                    for (var i = 0; i < Members.Length; i++)
                    {
                        var member = Members[i];
                        member.Configure(staticData);
                        Members[i] = member;
                    }
            }

            /// <summary>
            /// Equality and the hash use only Id, so two snapshots of the same guild with different
            /// names or members are equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is PublishedInfo))
                    return false;

                return ((PublishedInfo)obj).Id == Id;
            }

            public override int GetHashCode()
            {
                return Id;
            }

            public override string ToString()
            {
                if (!IsValid)
                    return "{ Guild (invalid) }";

                // Doubled braces print literal braces, and the invariant culture fixes the number
                // format. Id 7 named Alpha gives { Guild 7 - "Alpha" }.
                return string.Format(CultureInfo.InvariantCulture, "{{ Guild {0} - \"{1}\" }}", Id, Name);
            }
        } // struct PublishedInfo

        public enum JoinStatus
        {
            Anyone,
            WithApproval,
            WithInvite
        } // enum JoinStatus


        /// <summary>
        /// admin must not be null because its Id is read. Country defaults to "XX", the same code
        /// that UserService.HasCountrySpecified treats as unset for users, and UserJoinCounter
        /// starts at 1.
        /// </summary>
        public Guild(User admin, string name, JoinStatus status)
        {
            AdminUserId = admin.Id;
            Name = name;
            Status = status;
            Image = string.Empty;
            Flag = string.Empty;
            Country = "XX";
            Signature = string.Empty;
            UserJoinCounter = 1;
        }

        public Guild() { }
    } // class Guild
} // namespace QuaneRel.Db.Model.Entities
