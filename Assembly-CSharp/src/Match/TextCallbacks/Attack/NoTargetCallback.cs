/*
 * Watches ability clicks on the match HUD and plays the no-target notice for talents that need a
 * locked target. It subscribes once in its constructor and never unsubscribes.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.Talents;
using QuaneRel.UI.Match.Hud;
using UnityClient;
using UnityClient.GameMatch;

namespace Match.TextCallbacks.Attack
{
    /// <summary>
    /// Plays the "no target" notice when the player uses a talent that needs a locked target while
    /// none is focused.
    /// </summary>
    public class NoTargetCallback
    {
        private readonly MatchManager _matchManager;
        private readonly HudAbilityManager _hudAbilityManager;
        private readonly TalentService _talentService;

        public NoTargetCallback(MatchManager matchManager, HudAbilityManager hudAbilityManager, TalentService talentService)
        {
            _matchManager = matchManager;
            _hudAbilityManager = hudAbilityManager;
            _talentService = talentService;
            _hudAbilityManager.OnAbilityClickEvent += HudAbilityManager_OnAbilityClickEvent;
        }

        private void HudAbilityManager_OnAbilityClickEvent(UserAbility ability)
        {
            // Without a local mediator there is no local actor to check, so clicks outside a match
            // are ignored.
            if (_matchManager.LocalMediator == null)
            {
                return;
            }

            // The clicked ability is mapped to its talent entity, whose NeedLockedTarget flag
            // decides whether a focused target is required.
            var talent = _talentService.GetTalentEntity(ability);
            if (talent.NeedLockedTarget && _matchManager.LocalMediator.LocalActor.FocusingTarget == null)
            {
                CallbackTransformContainer.Instance.NoTarget.SetTrigger("in");
            }
        }
    }
}
