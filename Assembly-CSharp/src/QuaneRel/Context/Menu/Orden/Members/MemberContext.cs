/*
 * Each Configure overload assigns every display flag, so a reused slot context keeps nothing from
 * its previous role. The first overload turns the slot into a free one. The second shows a user as
 * a member, a request or an invite, by its two flags. Each flag is an EZData Property with a
 * public property for binding and a plain wrapper for code.
 */
using EZData;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

namespace QuaneRel.Context.Menu.Orden.Members
{
    /// <summary>
    /// One member slot of a guild profile: a member, a join request, an invite, or a free slot.
    /// An admin may remove members and answer requests, and may invite into a free slot.
    /// </summary>
    public class MemberContext : EZData.Context
    {
        public UserPublishedInfo User { get; private set; }

        /// <summary>
        /// A free slot.
        /// </summary>
        public void Configure(bool isAdmin)
        {
            // Drops the user from a previous Configure, so no stale user stays on a free slot.
            User = default(UserPublishedInfo);
            Nickname = string.Empty;
            MemberVisible = false;
            RequestVisible = false;
            InviteVisible = false;
            RemoveVisible = false;
            EmptyVisible = true;
            // On a free slot, only an admin gets the invite button.
            InviteButtonVisible = isAdmin;
        }

        /// <summary>
        /// The member view shows only when neither flag is set. With isRequest true, RequestVisible
        /// is true and MemberVisible false, so RemoveVisible is false even for an admin. If both
        /// flags are true, request and invite views show together.
        /// </summary>
        public void Configure(UserPublishedInfo user, bool isAdmin, bool isRequest = false, bool isInvite = false)
        {
            User = user;
            Nickname = user.Nickname;
            EmptyVisible = false;
            InviteButtonVisible = false;
            MemberVisible = !isRequest && !isInvite;
            RequestVisible = isRequest;
            InviteVisible = isInvite;
            // Reads the MemberVisible set just above, so this line must stay after it. Remove is
            // offered only to an admin, and only for a full member.
            RemoveVisible = isAdmin && MemberVisible;
        }

        /// <summary>
        /// The pattern repeats for each flag below: a private Property, a public accessor for
        /// binding, and a wrapper that reads or writes its value.
        /// </summary>
        private readonly Property<string> _privateNicknameProperty = new Property<string>();
        public Property<string> NicknameProperty { get { return _privateNicknameProperty; } }
        public string Nickname
        {
            get { return NicknameProperty.GetValue(); }
            set { NicknameProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateMemberVisibleProperty = new Property<bool>();
        public Property<bool> MemberVisibleProperty { get { return _privateMemberVisibleProperty; } }
        public bool MemberVisible
        {
            get { return MemberVisibleProperty.GetValue(); }
            set { MemberVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateRequestVisibleProperty = new Property<bool>();
        public Property<bool> RequestVisibleProperty { get { return _privateRequestVisibleProperty; } }
        public bool RequestVisible
        {
            get { return RequestVisibleProperty.GetValue(); }
            set { RequestVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateInviteVisibleProperty = new Property<bool>();
        public Property<bool> InviteVisibleProperty { get { return _privateInviteVisibleProperty; } }
        public bool InviteVisible
        {
            get { return InviteVisibleProperty.GetValue(); }
            set { InviteVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateRemoveVisibleProperty = new Property<bool>();
        public Property<bool> RemoveVisibleProperty { get { return _privateRemoveVisibleProperty; } }
        public bool RemoveVisible
        {
            get { return RemoveVisibleProperty.GetValue(); }
            set { RemoveVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateEmptyVisibleProperty = new Property<bool>();
        public Property<bool> EmptyVisibleProperty { get { return _privateEmptyVisibleProperty; } }
        public bool EmptyVisible
        {
            get { return EmptyVisibleProperty.GetValue(); }
            set { EmptyVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateInviteButtonVisibleProperty = new Property<bool>();
        public Property<bool> InviteButtonVisibleProperty { get { return _privateInviteButtonVisibleProperty; } }
        public bool InviteButtonVisible
        {
            get { return InviteButtonVisibleProperty.GetValue(); }
            set { InviteButtonVisibleProperty.SetValue(value); }
        }
    }
}
