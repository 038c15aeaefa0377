/*
 * Round-trips model objects through an AqlaSerializer RuntimeTypeModel that is set up for the
 * client. It also tests the name-to-type resolution that this setup relies on. Every test shares
 * one model, built once by ProtobufInitializer.Initialize. Each test serializes a graph with it
 * and deserializes a fresh copy. It then checks values, reference identity and runtime subtypes on
 * that copy.
 */
using System.Linq;
using AqlaSerializer.Meta;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;
using QuaneRel.Shared;
using Xunit;

namespace QuaneRel.Tests.Libraries
{
    public class SerializationTests
    {
        /// <summary>
        /// Static and readonly, so it is configured once when the class loads and reused by every
        /// test.
        /// </summary>
        private static readonly RuntimeTypeModel Model = CreateClientModel();

        private static RuntimeTypeModel CreateClientModel()
        {
            var model = TypeModel.Create();
            // Initialize receives the model id, the assembly that holds User and the empty model
            // it configures.
            ProtobufInitializer.Initialize(AModelId.WithClient, typeof(User).Assembly, model);
            return model;
        }

        [Fact]
        public void L1_UserRoundTripsWithItsCharactersChestsAndSharedReferences()
        {
            var character = new Character { Id = 3, PublicInfo = new CharacterPublicInfoHolder { Kills = 5 } };
            // CloneAndMakeRef wraps the stock, and the test later reads it back through its S
            // member, expecting Attack 4.
            character.PublicInfo.CurrentStock = new StockV { Attack = 4 }.CloneAndMakeRef();
            var user = new User { Id = 7, Nickname = "Knight", GuildPublishedInfo = new Guild.PublishedInfo { Id = 5, Name = "G" } };
            user.Characters.Add(character);
            user.SelectedCharacter = character;
            // This points back to the user itself, so the serialized graph contains a cycle that
            // must survive the round trip.
            user.UpdateableData.User = user;
            user.Chests.Add(new UserChest { Id = 9, Coins = 4 });

            var copy = Model.Deserialize<User>(Model.Serialize(user));

            Assert.Equal("Knight", copy.Nickname);
            Assert.Same(copy.Characters.Single(), copy.SelectedCharacter);
            Assert.Equal(5, copy.SelectedCharacter.PublicInfo.Kills);
            Assert.Equal(4, copy.SelectedCharacter.PublicInfo.CurrentStock.S.Attack);
            Assert.Equal(4, copy.Chests.Single().Coins);
            // GuildPublishedInfo comes back typed as its declared member type and must be cast, so
            // the concrete subtype has to survive.
            Assert.Equal("G", ((Guild.PublishedInfo)copy.GuildPublishedInfo).Name);
        }

        [Fact]
        public void SubtypesAndEngineValuesKeepTheirTypeAndValue()
        {
            // A base-typed container holds a PowerUpBuffSettings whose Effects list mixes two
            // effect subtypes, which tests polymorphism at two levels.
            Container<BasicBuffSettings> buff = new PowerUpBuffSettings { Name = "haste", Effects = { new StunEffectSettings(), new GradualHPEffectSettings() } };
            // Six values build the transform; the test then compares Position.Z and Rotation.Y
            // after the round trip.
            var transform = new TransformData(1, 2, 3, 0, 90, 0);

            var buffCopy = Model.Deserialize<Container<BasicBuffSettings>>(Model.Serialize(buff));
            var transformCopy = Model.Deserialize<TransformData>(Model.Serialize(transform));

            Assert.IsType<PowerUpBuffSettings>(buffCopy.Value);
            Assert.IsType<GradualHPEffectSettings>(buffCopy.Value.Effects[1]);
            Assert.Equal(transform.Position.Z, transformCopy.Position.Z);
            Assert.Equal(transform.Rotation.Y, transformCopy.Rotation.Y);
        }

        /// <summary>
        /// The first case is assembly-qualified and resolves to User; the second has no
        /// comma-separated assembly part and leaves Type null.
        /// </summary>
        [Theory]
        [InlineData("QuaneRel.Db.Model.Entities.User, Assembly-CSharp, Version=0.0.0.0", typeof(User))]
        [InlineData("QuaneRel.Db.Model.Entities.User", null)]
        public void ResolveTypeReadsTheNameBeforeTheAssemblyPart(string formattedName, System.Type expected)
        {
            var args = new TypeFormatEventArgs { FormattedName = formattedName };

            ProtobufInitializer.ResolveType(args, typeof(User).Assembly);

            Assert.Equal(expected, args.Type);
        }

        [Fact]
        public void ResolveTypeKeepsATypeAlreadyResolved()
        {
            // Type is already set, so ResolveType must leave it as string even though the name
            // would otherwise resolve to User.
            var args = new TypeFormatEventArgs { Type = typeof(string), FormattedName = "QuaneRel.Db.Model.Entities.User, A" };

            ProtobufInitializer.ResolveType(args, typeof(User).Assembly);

            Assert.Equal(typeof(string), args.Type);
        }
    }
}
