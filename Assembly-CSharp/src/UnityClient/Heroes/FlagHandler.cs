/*
 * Handles a hero's flag interactions. PickUpFlag, DropFlag, DeliverFlag and ReturnFlag each update
 * HeroCarryFlag, notify the flag, fill the single shared FlagInfoEvent and publish it through
 * FlagEvent, then log. SetOwner must come first, because every method except DropFlag reads the
 * owner before it tells the flag anything; DropFlag notifies the flag and publishes first and
 * reads the owner only for its log line. Deliveries are counted in FlagDeliveredCount and
 * announced through an event, while returns are counted in the reactive FlagReturned.
 */
using QuaneRel.Client;
using SimpleLogger;
using UnityClient.GameMatch.FlagSystem;
using UnityClient.MeleeSystem;
using UnityClient.Heroes.Models;
using UniRx;
using Uniject;

namespace UnityClient.Heroes
{
    public class FlagInfoEvent
    {
        public FlagHeroEvent FlagHeroEvent { get; set; }
        public Flag Flag { get; set; }
    }

    public class FlagHandler
    {
        private Hero _owner;
        public ISubject<FlagInfoEvent> FlagEvent;
        /// <summary>
        /// One instance is reused for every publish; a subscriber that keeps it sees later events
        /// overwrite Flag and FlagHeroEvent.
        /// </summary>
        private readonly FlagInfoEvent _flagInfoEvent = new FlagInfoEvent();
        public readonly ReactiveProperty<int> FlagReturned = new ReactiveProperty<int>();
        public FlagHandler()
        {
            FlagEvent = new Subject<FlagInfoEvent>();
        }

        internal void SetOwner(Hero owner)
        {
            _owner = owner;
        }

        public ITransform Transform { get { return _owner.Transform; } }

        public void PickUpFlag(Flag flag)
        {
            // A dead owner cannot pick up: no state change, no flag call and no event.
            if (_owner.IsDead.Value)
            {
                return;
            }

            // Carry state is set before the flag handles the pickup.
            HeroCarryFlag = true;
            flag.HandlePickUp(_owner);
            _flagInfoEvent.Flag = flag;
            _flagInfoEvent.FlagHeroEvent = FlagHeroEvent.PickUp;
            FlagEvent.OnNext(_flagInfoEvent);
            Logger.Log<FlagHandler>("Actor id = " + _owner.ActorId + ": Hero picked up flag", false);
        }

        public void DropFlag(Flag flag)
        {
            flag.HandleDrop();
            HeroCarryFlag = false;
            _flagInfoEvent.Flag = flag;
            _flagInfoEvent.FlagHeroEvent = FlagHeroEvent.Drop;
            FlagEvent.OnNext(_flagInfoEvent);
            Logger.Log<FlagHandler>("Actor id = " + _owner.ActorId + ": Hero drop flag", false);
        }

        public int FlagDeliveredCount { get; set; }
        public event System.Action<int> FlagDeliveredCountChanged;

        public void DeliverFlag(Flag flag)
        {
            HeroCarryFlag = false;
            FlagDeliveredCount += 1;
            // Raised only when there are subscribers, with the new total: a count going from 0 to
            // 1 passes 1.
            if (FlagDeliveredCountChanged != null)
            {
                FlagDeliveredCountChanged(FlagDeliveredCount);
            }
            flag.HandleDeliver();
            _flagInfoEvent.Flag = flag;
            _flagInfoEvent.FlagHeroEvent = FlagHeroEvent.Capture;
            FlagEvent.OnNext(_flagInfoEvent);
            Logger.Log<FlagHandler>("Actor id = " + _owner.ActorId + ": Hero deliver flag", false);
        }

        public void ReturnFlag(Flag flag)
        {
            HeroCarryFlag = false;
            // The increment notifies FlagReturned subscribers with the new total before the flag
            // handles the return.
            FlagReturned.Value += 1;
            flag.HandleReturn();
            _flagInfoEvent.Flag = flag;
            _flagInfoEvent.FlagHeroEvent = FlagHeroEvent.Return;
            FlagEvent.OnNext(_flagInfoEvent);
            Logger.Log<FlagHandler>("Actor id = " + _owner.ActorId + ": Hero return flag", false);
        }

        public bool HeroCarryFlag { get; set; }
    }
}
