/*
 * Builds an ability controller by reflection. The hero class name and ability name in the settings
 * form a full type name, and that type is resolved and then constructed. The constructor receives
 * a new BasicAbilityModel and the particle that AbilityParticleRepository holds for that ability
 * and owner actor. The repository must already be filled for the owner, or the controller gets a
 * null particle. An unknown type yields null rather than an exception.
 */
using QuaneRel.Db.Model.AbilitySettings;
using System;
using UniRx;
using UnityClient;
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using UnityClient.Heroes.Models;
using System.Text;
using ExitGames.Client.Photon;
using SimpleLogger;

namespace QuaneRel.Abilities
{
    public class AbilityFactory
    {
        private readonly INetworkManager _networkManager;
        private readonly AbilityParticleRepository _abilityParticleRepository;
        private readonly StringBuilder _builder = new StringBuilder();

        public AbilityFactory(
            INetworkManager networkManager,
            AbilityParticleRepository abilityParticleRepository)
        {
            _networkManager = networkManager;
            _abilityParticleRepository = abilityParticleRepository;
        }

        public BasicAbilityController CreateAbility(BasicAbilitySettings settings, Hero owner)
        {
            var heroClass = settings.DbEntity.Class.Name;
            // The builder is a reused field, so resetting its length first keeps the previous
            // call's name out of this one.
            _builder.Length = 0;
            // For example class "Rogue" and ability "Ambush" give
            // "QuaneRel.Heroes.Abilities.Rogue.Ambush", which must match a namespace and class
            // name exactly.
            _builder
                .Append("QuaneRel.Heroes.Abilities.")
                .Append(heroClass)
                .Append(".")
                .Append(settings.DbEntity.Name);

            // Without an assembly name, Type.GetType searches only the calling assembly and the
            // core library, so the ability class must live in this assembly.
            var type = Type.GetType(_builder.ToString());

            SimpleLogger.Logger.Log("type = null " + (type == null));

            if (type == null)
            {
                return null;
            }

            var particle = _abilityParticleRepository.GetParticleByAbilityId(
                settings.DbEntity.Id,
                owner.ActorId);

            if (particle == null)
            {
                Debug.LogError("ability particle null: " + settings.DbEntity.Name);
            }
            else
            {
                Debug.LogError("ability particle loaded: " + settings.DbEntity.Name);
            }

            var model = new BasicAbilityModel(settings, owner);

            var parameters = new object[] {model, particle};
            // The resolved type needs a public constructor taking the model and then the particle,
            // in that order, as Ambush and the other abilities have; otherwise CreateInstance
            // throws.
            var controller = (BasicAbilityController)Activator.CreateInstance(type, parameters);
            return controller;
        }
    }
}
