/*
 * Stores one ChallengeInfo per challenge in PlayerPrefs as the base64 text of its protobuf
 * encoding, under a key of "challengeId" plus the challenge id, and reads it back by the same key.
 * Writing and reading share one runtime type model created per handler.
 */
using System;
using System.IO;
using QuaneRel.Db.Model.Entities;
using ProtoBuf.Meta;
using UnityClient;
using UnityEngine;

namespace UI.Menu.DailyChallenges
{
    public class ChallengeSerializationHandler
    {
        private readonly INetworkManager _networkManager;
        private readonly RuntimeTypeModel _model;

        public ChallengeSerializationHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            // A fresh runtime model with AutoCompile turned off, used for both directions.
            _model = TypeModel.Create();
            _model.AutoCompile = false;
        }

        public void SerializeChallenge(ChallengeInfo challengeInfo)
        {
            using (var mstream = new MemoryStream())
            {
                _model.Serialize(mstream, challengeInfo);

                var serializedData = Convert.ToBase64String(mstream.ToArray());
                PlayerPrefs.SetString("challengeId" + challengeInfo.ChallengeId, serializedData);
                // Save writes PlayerPrefs to storage right away instead of waiting for the
                // application to exit.
                PlayerPrefs.Save();
            }
        }

        public ChallengeInfo DeserializeChallengeInfoById(int id)
        {
            string serializedChallengeInfo = PlayerPrefs.GetString("challengeId" + id, string.Empty);
            // A missing key yields null, which ChallengeChanged treats as no snapshot.
            if (string.IsNullOrEmpty(serializedChallengeInfo))
                return null;

            var data = Convert.FromBase64String(serializedChallengeInfo);
            using (var mstream = new MemoryStream(data))
            {
                return (_model.Deserialize(mstream, null, typeof(ChallengeInfo)) as ChallengeInfo);
            }
        }

        /// <summary>
        /// Builds a day-stamped info from a UserChallenge; the three status flags keep their
        /// default values.
        /// </summary>
        public ChallengeInfo GetChallengeInfoByUserChallenge(UserChallenge userChallenge)
        {
            return new ChallengeInfo()
            {
                DayOfYear = _networkManager.Client.ServerUtcNow.DayOfYear,
                ChallengeId = userChallenge.Id,
                Counter = userChallenge.Counter
            };
        }
    }
}
