/*
 * Exercises shared helpers: OperationResult chaining, where derived results fill in once the
 * source is set; the set-once result rules; angle packing; time-cycle arithmetic; enumerable
 * extensions; a cache; StopwatchInt; and StateController. Each test feeds small inputs and asserts
 * exact outputs, so the expected numbers record the helpers' arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aqla;
using ExitGames.Client.Photon;
using QuaneRel.Shared;
using Xunit;

namespace QuaneRel.Tests.Libraries
{
    public class SharedHelpersTests
    {
        [Fact]
        public void L2_ChainedResultsArriveWhenTheSourceResultIsSet()
        {
            var source = new OperationResult<OperationResponse>();
            // ChainAsOkOrError turns a response into a bool; ReturnCode 0 becomes true.
            IOperationResult<bool> ok = source.ChainAsOkOrError();
            IOperationResult<string> text = ok.Chain(x => x ? "ok" : "error");
            // The source has no result yet, so neither chained result has one either.
            Assert.False(text.HasResult);

            // Setting the source flows through both chains, so text becomes "ok".
            source.Result = new OperationResponse { ReturnCode = 0 };

            Assert.Equal("ok", text.Result);
        }

        [Fact]
        public void ChainingRules()
        {
            // A nonzero ReturnCode such as 3, or a null response, both map to false.
            Assert.False(new OperationResult<OperationResponse>(new OperationResponse { ReturnCode = 3 }).ChainAsOkOrError().Result);
            Assert.False(new OperationResult<OperationResponse>((OperationResponse)null).ChainAsOkOrError().Result);
            var inner = new OperationResult<int>();
            // The selector returns another pending result, so outer stays empty until inner is set
            // and then takes inner's value.
            var outer = new OperationResult<int>(1).Chain(x => (IOperationResult<int>)inner);
            Assert.False(outer.HasResult);
            inner.Result = 2;
            Assert.Equal(2, outer.Result);
            // A selector that returns a null result leaves the chained result at default 0.
            Assert.Equal(0, new OperationResult<int>(1).Chain(x => (IOperationResult<int>)null).Result);
            Assert.Throws<ArgumentNullException>(() => ((IOperationResult<int>)null).Chain(x => x));
        }

        [Fact]
        public void ResultIsSetOnceAndCannotBeReadBefore()
        {
            var result = new OperationResult<int>();
            // Reading before any set throws, and a second set throws too, so a result can be
            // assigned only once.
            Assert.Throws<InvalidOperationException>(() => result.Result);
            result.Result = 1;
            Assert.Throws<InvalidOperationException>(() => result.Result = 2);
        }

        [Fact]
        public void L3_SharedHelpersComputeTheirValues()
        {
            // 90 degrees packs to 16383; -90 unpacks to 270 within one decimal place, so negative
            // angles come back in the positive range.
            Assert.Equal(16383, AnglePacker.Pack(90));
            Assert.Equal(270f, AnglePacker.Unpack(AnglePacker.Pack(-90)), 1);
            // From 05:00, the next 03:00 is 22 hours away: 22 × 3,600,000 = 79,200,000 ms.
            Assert.Equal(79200000, SharedUtilities.GetMillisecondsToNextHourApproach(3, new DateTime(2020, 1, 1, 5, 0, 0)));
            // With 600 s cycles from midnight, the boundaries are 00:00, 00:10 and 00:20; at 00:25
            // the latest one passed is 00:20.
            Assert.Equal(new DateTime(2020, 1, 1, 0, 20, 0), SharedUtilities.GetNextCycleStartTimeInPast(new DateTime(2020, 1, 1), new DateTime(2020, 1, 1, 0, 25, 0), 600));
            Assert.InRange(SharedUtilities.GetRandomString(3, 5).Length, 3, 5);
            // Five items split by 2 give groups of 2, 2 and 1, with the remainder in the last
            // group.
            Assert.Equal(new[] { 2, 2, 1 }, Enumerable.Range(0, 5).SplitBy(2).Select(p => p.Count()));
            // Shuffle keeps every element exactly once, so sorting restores 0..19.
            Assert.Equal(Enumerable.Range(0, 20), EnumerableExtensions.Shuffle(Enumerable.Range(0, 20)).OrderBy(x => x));
            // Only "b" has nonzero weight, so it is always picked.
            Assert.Equal("b", new[] { "a", "b", "c" }.PeekRandom(x => x == "b" ? 1f : 0f));
            var cache = new Cache<int, object>(k => new object());
            // The factory result is cached, so the same key returns the same instance.
            Assert.Same(cache[1], cache[1]);
            // StartNewWithTimeSpent(500) counts as already having 500 ms elapsed.
            Assert.True(StopwatchInt.StartNewWithTimeSpent(500).IsElapsed(500));
        }

        [Fact]
        public void CycleStartsNowWhenTooCloseToTheNextBoundaryOrNotYetPassed()
        {
            var latest = new DateTime(2020, 1, 1);
            // At 595 s the next boundary at 600 is 5 s away, and at 1195 s the one at 1200 is, so
            // both return the current time instead of a past boundary.
            Assert.Equal(latest.AddSeconds(595), SharedUtilities.GetNextCycleStartTimeInPast(latest, latest.AddSeconds(595), 600));
            Assert.Equal(latest.AddSeconds(1195), SharedUtilities.GetNextCycleStartTimeInPast(latest, latest.AddSeconds(1195), 600));
            // At exactly 03:00 with hour 3 the wait is 0, not a full day.
            Assert.Equal(0, SharedUtilities.GetMillisecondsToNextHourApproach(3, new DateTime(2020, 1, 1, 3, 0, 0)));
        }

        [Fact]
        public void StateControllerExitsTheOldStateBeforeEnteringTheNewOne()
        {
            var log = new List<string>();
            var a = new LoggingState("a", log);
            // The constructor enters a (+a); assigning a again adds nothing, b exits a before
            // entering, and null only exits b.
            var controller = new StateController<LoggingState>(a);
            controller.State = a;
            controller.State = new LoggingState("b", log);
            controller.State = null;
            Assert.Equal(new[] { "+a", "-a", "+b", "-b" }, log);
        }

        [Fact]
        public void StopwatchRules()
        {
            // GetTimeDiff subtracts the second argument from the first: 100 − 40 = 60.
            Assert.Equal(60, StopwatchInt.GetTimeDiff(100, 40));
            var sw = StopwatchInt.StartNew();
            // Calling Start on a running stopwatch throws; Reset stops it, so it converts to false
            // and reports 0 ms.
            Assert.Throws<InvalidOperationException>(() => sw.Start());
            sw.Reset();
            Assert.False(sw);
            Assert.Equal(0, sw.ElapsedMilliseconds);
        }

        [Fact]
        public void WeightedPeekSkipsZeroChancesAndRejectsNulls()
        {
            // An item with zero weight is never chosen, so 2 is returned.
            Assert.Equal(2, new[] { 1, 2 }.PeekRandom(x => x == 1 ? 0f : 5f));
            Assert.Throws<ArgumentNullException>(() => new[] { 1 }.PeekRandom((Func<int, float>)null));
            // An empty source with these arguments throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new int[0].PeekRandom(x => true, false));
            // No item passes the x > 5 filter, so the default value 0 is returned.
            Assert.Equal(0, new[] { 1, 2 }.PeekRandom(x => 1f, x => x > 5));
        }

        /// <summary>
        /// Records entries as "+name" and exits as "-name" in a shared list, so the test can check
        /// the order of calls.
        /// </summary>
        private class LoggingState : IState
        {
            private readonly string _name;
            private readonly List<string> _log;

            public LoggingState(string name, List<string> log)
            {
                _name = name;
                _log = log;
            }

            public void HandleStateEntered() { _log.Add("+" + _name); }
            public void HandleStateExited() { _log.Add("-" + _name); }
        }
    }
}
