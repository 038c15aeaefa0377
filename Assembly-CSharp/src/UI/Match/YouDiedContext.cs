/*
 * Backs the death screen with bindable properties: Show copies the local player's kills, deaths
 * and assists from the match results and finds the killer's nick by actor number, Close only hides
 * the screen, and Destroy hides it and clears every value. Each value has two members: a Property
 * for data binding and a plain get/set that reads and writes that Property. Configure only hides
 * the screen, so values from an earlier show stay until Destroy clears them.
 */
using System.Linq;
using EZData;
using QuaneRel;

namespace UI.Match
{
    /// <summary>
    /// Screen shown while the local hero is dead: who killed it and the local player's kills,
    /// deaths and assists so far.
    /// </summary>
    public class YouDiedContext : Context
    {
        /// <summary>
        /// One backing Property per value; the public Property getters hand out these same
        /// instances, so bindings and the plain setters share them.
        /// </summary>
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<string> _privateKillerProperty = new Property<string>();
        private readonly Property<int> _privateKillsProperty = new Property<int>();
        private readonly Property<int> _privateDeathsProperty = new Property<int>();
        private readonly Property<int> _privateAssistsProperty = new Property<int>();

        public void Configure()
        {
            // Only the visibility is reset here; killer and counters keep whatever the last Show
            // or Destroy left.
            Close();
        }

        /// <summary>
        /// Results without the local player's stats show only the screen.
        /// </summary>
        public void Show(MatchResults matchResults)
        {
            // When MyStats is null, Kills, Deaths, Assists and Killer keep their previous values.
            var myStats = matchResults.MyStats;
            if (myStats != null)
            {
                Kills = myStats.Kills;
                Deaths = myStats.Deaths;
                Assists = myStats.Assists;
                // The killer is the first stats entry whose ActorNr equals LastDestroyedByActorNr;
                // with no Stats or no match Killer becomes empty, e.g. LastDestroyedByActorNr 7
                // and no entry with actor 7 shows a blank name.
                var killer = matchResults.Stats == null
                    ? null
                    : matchResults.Stats.FirstOrDefault(s => s.ActorNr == myStats.LastDestroyedByActorNr);
                Killer = killer != null ? killer.Nick : string.Empty;
            }
            Visible = true;
        }

        public void Close()
        {
            Visible = false;
        }

        public void Destroy()
        {
            Close();
            // Clearing to empty and zero means a later Show without MyStats shows blanks instead
            // of the previous death's numbers.
            Killer = string.Empty;
            Kills = 0;
            Deaths = 0;
            Assists = 0;
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value, false); }
        }

        public Property<string> KillerProperty
        {
            get { return _privateKillerProperty; }
        }

        public string Killer
        {
            get { return KillerProperty.GetValue(); }
            set { KillerProperty.SetValue(value, false); }
        }

        public Property<int> KillsProperty
        {
            get { return _privateKillsProperty; }
        }

        public int Kills
        {
            get { return KillsProperty.GetValue(); }
            set { KillsProperty.SetValue(value, false); }
        }

        public Property<int> DeathsProperty
        {
            get { return _privateDeathsProperty; }
        }

        public int Deaths
        {
            get { return DeathsProperty.GetValue(); }
            set { DeathsProperty.SetValue(value, false); }
        }

        public Property<int> AssistsProperty
        {
            get { return _privateAssistsProperty; }
        }

        public int Assists
        {
            get { return AssistsProperty.GetValue(); }
            set { AssistsProperty.SetValue(value, false); }
        }
    }
}
