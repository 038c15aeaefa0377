/*
 * Checks how DataContract maps typed requests, responses and events to and from the byte-keyed
 * Photon parameter dictionaries. The tests build parameters from typed objects and read them back.
 * They also confirm that a missing required member throws InvalidOperationException, while an
 * unset optional member is simply left out.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using QuaneRel.Client.Serialization;
using QuaneRel.Events.Game;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;
using QuaneRel.Operations.Shared;
using Xunit;

namespace QuaneRel.Tests.Libraries
{
    public class ContractTests
    {
        [Fact]
        public void L4_ContractsMapToAndFromPhotonParameters()
        {
            // The assertions below expect the ChestOpen code to cast to 99 and Id to land under
            // key 0.
            var request = DataContract.Request((byte)OperationCode.ChestOpen, new ChestOpenRequest { Id = 4, InstantOpen = true });
            // This reuses the request's own dictionary as response input, so the same key layout
            // must map back onto InstantOpen.
            var response = DataContract.Response<ChestOpenRequest>(request.Parameters);
            var ev = DataContract.Event<MatchResultsEvent>(new EventData { Code = 2, Parameters = new Dictionary<byte, object> { { 1, new MatchResults { CoinsGained = 7 } } } });
            // Key 254 carries 3, which the test expects to surface as ActorNr; the other keys feed
            // the remaining damage members.
            var damage = DataContract.Event<DamageAppliedEvent>(new EventData { Parameters = new Dictionary<byte, object> { { 254, 3 }, { 0, 4 }, { 1, (byte)1 }, { 3, 20 }, { 4, 1f } } });

            Assert.Equal((byte)99, request.OperationCode);
            Assert.Equal(4, request.Parameters[0]);
            Assert.True(response.InstantOpen);
            Assert.Equal(7, ev.Results.CoinsGained);
            Assert.Equal(3, damage.ActorNr);
        }

        [Fact]
        public void MissingParametersFailOnlyWhenRequired()
        {
            // A ChangeNicknameRequest with nothing set throws, so at least one of its members is
            // required.
            Assert.Throws<InvalidOperationException>(() => DataContract.Request(0, new ChangeNicknameRequest()));
            // With only Message set, key 2 is absent rather than holding a null.
            Assert.False(DataContract.Request(0, new ChatMessageRequest { Message = "m" }).Parameters.ContainsKey(2));
            // A response with key 0 alone still lacks a required key and throws.
            Assert.Throws<InvalidOperationException>(() => DataContract.Response<ChestOpenRequest>(new Dictionary<byte, object> { { 0, 1 } }));
        }

        [Fact]
        public void ResponseKeepsTheRawFieldsBesideTheMappedMembers()
        {
            var raw = new OperationResponse { ReturnCode = 2, DebugMessage = "d", Parameters = new Dictionary<byte, object>() };

            // When the whole OperationResponse is passed, ReturnCode is kept and the very same
            // Parameters instance is carried over, not a copy.
            var typed = DataContract.Response<OperationResponse>(raw);

            Assert.Equal((short)2, typed.ReturnCode);
            Assert.Same(raw.Parameters, typed.Parameters);
        }
    }
}
