/*
 * Holds one player slot's display data for a matching screen as EZData properties and drives that
 * slot's Animator with named triggers. Callers move the slot between states through the
 * Set...Status methods. Each one stores the state in State and then fires one trigger. The two
 * SetUserFoundStatus overloads fill nickname, level, rating, flag sprite and class icon from
 * either a room-player event element or a user's published info. Animator must be assigned before
 * any status method or Reset runs, because each of them calls it directly.
 */
using UnityEngine;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Master;

namespace QuaneRel.Matching
{
    public class MatchingPlayerContext : EZData.Context
    {
        /// <summary>
        /// Each backing Property is exposed twice below: once as the Property object and once as a
        /// plain value accessor whose setter calls SetValue with false.
        /// </summary>
        private readonly Property<Sprite> _privateFlagProperty = new Property<Sprite>();
        private readonly Property<string> _privateNicknameProperty = new Property<string>();
        private readonly Property<int> _privatePlayerLevelProperty = new Property<int>();
        private readonly Property<int> _privateRatingProperty = new Property<int>();
        private readonly Property<string> _privateClassIconProperty = new Property<string>();
        /// <summary>
        /// Holds a MatchingPlayerState cast to int. With default enum numbering that is Searching
        /// 0, Mixing 1, Found 2 and Matched 3.
        /// </summary>
        private readonly Property<int> _privateStateProperty = new Property<int>();
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();

        /// <summary>
        /// Only the public SetPlayer assigns this, from User.Id. The PublishedInfo path leaves it
        /// unchanged, so it keeps whatever id was set before.
        /// </summary>
        public int UserId { get; private set; }

        public enum MatchingPlayerState
        {
            Searching,
            Mixing,
            Found,
            Matched
        }

        /// <summary>
        /// If User.IsValid is false, the shown rating is maxMatchRating. For example, an invalid
        /// user with maxMatchRating 1500 shows 1500. SetUserFoundStatus passes 0 here.
        /// </summary>
        public void SetPlayer(MatchingRoomPlayersEvent.Element playerElement, int maxMatchRating = 0)
        {
            Nickname = playerElement.Nickname;
            PlayerLevel = playerElement.PlayerLevel;
            Rating = !playerElement.User.IsValid
                ? maxMatchRating
                : playerElement.User.Rating;

            // Loads the sprite from Resources at "flags2.0/" plus the lowercased country, so "DE"
            // loads "flags2.0/de". A null Country throws on ToLower.
            Flag = Resources.Load<Sprite>("flags2.0/" + playerElement.Country.ToLower());
            // ClassIcon stores the class id as text, not an image.
            ClassIcon = playerElement.ClassId.ToString();
            UserId = playerElement.User.Id;
            SimpleLogger.Logger.Log<MatchingPlayerContext>("SetPlayer -> player " + playerElement.Nickname + ", country " + playerElement.Country, false);
        }

        /// <summary>
        /// Unlike the public overload, this never touches UserId and always uses the user's own
        /// Rating with no fallback.
        /// </summary>
        private void SetPlayer(User.PublishedInfo userInfo)
        {
            Nickname = userInfo.Nickname;
            PlayerLevel = userInfo.Level;
            Rating = userInfo.Rating;
            Flag = Resources.Load<Sprite>("flags2.0/" + userInfo.Country.ToLower());
            ClassIcon = userInfo.SelectedCharacter.ClassId.ToString();
        }

        public void SetSearchingStatus()
        {
            SetState(MatchingPlayerState.Searching);
            Animator.SetTrigger("idle");
        }

        public void SetUserFoundStatus(MatchingRoomPlayersEvent.Element playerElement)
        {
            SetState(MatchingPlayerState.Found);
            SetPlayer(playerElement, 0);
            Animator.SetTrigger("appear");
        }

        public void SetUserFoundStatus(User.PublishedInfo userInfo)
        {
            SetState(MatchingPlayerState.Found);
            SetPlayer(userInfo);
            Animator.SetTrigger("appear");
        }

        public void SetMixingStatus()
        {
            SimpleLogger.Logger.Log<MatchingPlayerContext>("SetMixingStatus", false);
            SetState(MatchingPlayerState.Mixing);
            Animator.SetTrigger("dice");
        }

        public void SetMatchedStatus()
        {
            SetState(MatchingPlayerState.Matched);
            Animator.SetTrigger("rollout");
        }

        /// <summary>
        /// Fires "reset" and then clears any still-pending "idle", "appear", "dice" or "rollout"
        /// trigger, so a trigger queued earlier cannot fire after the reset.
        /// </summary>
        public void Reset()
        {
            SetState(MatchingPlayerState.Searching);
            Animator.SetTrigger("reset");
            Animator.ResetTrigger("idle");
            Animator.ResetTrigger("appear");
            Animator.ResetTrigger("dice");
            Animator.ResetTrigger("rollout");
        }

        private void SetState(MatchingPlayerState state)
        {
            // The enum is cast to int before storing, so readers of State compare against the
            // enum's numeric order.
            State = (int)state;
        }

        public Property<Sprite> FlagProperty
        {
            get { return _privateFlagProperty; }
        }

        public Sprite Flag
        {
            get { return FlagProperty.GetValue(); }
            set { FlagProperty.SetValue(value, false); }
        }

        public Property<string> NicknameProperty
        {
            get { return _privateNicknameProperty; }
        }

        public string Nickname
        {
            get { return NicknameProperty.GetValue(); }
            set { NicknameProperty.SetValue(value, false); }
        }

        public Property<int> PlayerLevelProperty
        {
            get { return _privatePlayerLevelProperty; }
        }

        public int PlayerLevel
        {
            get { return PlayerLevelProperty.GetValue(); }
            set { PlayerLevelProperty.SetValue(value, false); }
        }

        public Property<int> RatingProperty
        {
            get { return _privateRatingProperty; }
        }

        public int Rating
        {
            get { return RatingProperty.GetValue(); }
            set { RatingProperty.SetValue(value, false); }
        }

        public Property<string> ClassIconProperty
        {
            get { return _privateClassIconProperty; }
        }

        public string ClassIcon
        {
            get { return ClassIconProperty.GetValue(); }
            set { ClassIconProperty.SetValue(value, false); }
        }

        public Property<int> StateProperty
        {
            get { return _privateStateProperty; }
        }

        public int State
        {
            get { return StateProperty.GetValue(); }
            set { StateProperty.SetValue(value, false); }
        }

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value, false); }
        }
    }
}
