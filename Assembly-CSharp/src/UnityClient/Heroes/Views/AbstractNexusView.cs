/*
 * Nexus view whose INexusView members are mostly empty; only positioning does anything.
 * Respawn(position) places the object, and hiding it moves the object out of the way.
 */
using Ninject;
using UnityClient.Unsorted;
using UnityEngine;
using QuaneRel.Heroes.Views;
using UnityClient.AbilitySystem;
using UnityClient.Heroes.Models;
using UnityClient.Heroes.Views.Handlers;
using Uniject;
using Uniject.Impl;
using UniRx;

namespace UnityClient.Heroes.Views
{
    public abstract class AbstractNexusView : TestableComponent, INexusView
    {
        private ParticleSystem[] _particles;
        protected AbstractNexusView(TestableGameObject obj)
            :base(obj)
        {
            var unityObj = (UnityGameObject)obj;
            // Gathers every ParticleSystem under the object once, at construction.
            _particles = unityObj.obj.GetComponentsInChildren<ParticleSystem>();
        }

        /// <summary>
        /// Write-only. Setting it to false moves the object 1000 units below the world origin; true
        /// changes nothing, so only Respawn(position) brings it back.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (!value)
                {
                    Obj.transform.Position = -Vector3.up * 1000f;
                }
            }
        }
        public bool Friendly { get; set; }
        public void Respawn(Vector3 position)
        {
            Obj.transform.Position = position;
        }

        public void Respawn()
        {
        }

        public void Die()
        {
            
        }

        public float Speed { get; set; }
        public IColorHandler ColorHandler { get; private set; }
        public BaseAttackViewHandler AttackHandler { get; private set; }
        public MovementHandler MovementHandler { get; private set; }
        public void SetTransform(ITransform transform)
        {
        }

        public void SetHero(Hero hero)
        {
        }

        public void SetAbilityIndex(int abilityIndex)
        {
        }

        public void SetBuffIndex(int buffIndex)
        {
        }

        public float SpawnThrowableDelay { get; private set; }
        public bool UpdateEnabled { private get; set; }

        public void Destroy()
        {
        }

    }
}
