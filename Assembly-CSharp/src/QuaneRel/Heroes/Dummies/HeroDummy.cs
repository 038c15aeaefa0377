/*
 * Wraps a hero's Unity game object for testable code. The constructor builds animator, character
 * controller, audio source and stealth-mode wrappers around the same underlying object and parents
 * the billboard anchor to it. Actor is assigned later through Configure, and IsLocal,
 * CharacterClassId and Melee read through it, so those need Configure first. ShootPoint is left
 * for subclasses to assign.
 */
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using Logic.Heroes.Controllers;
using Logic.Heroes.Interfaces;
using SlimMath;
using Uniject;
using UnityEngine;
using UnityObject = UnityEngine.Object;
using IUnityTransform = Uniject.ITransform;
using IUnityAnimator = Uniject.IAnimator;
using IUnityAudioSource = Uniject.IAudioSource;
using ICharacterController = Uniject.ICharacterController;
using Uniject.Impl;

namespace QuaneRel.Heroes.Dummies
{
    public class HeroDummy : TestableComponent
    {
        protected readonly IUnityAnimator _animator;
        protected readonly ICharacterController _controller;
        protected readonly IUnityAudioSource _audioSource;
        protected readonly IStealthMode _stealthMode;

        public HeroDummy(TestableGameObject obj, TestableGameObject anchorBillboardPoint, float throwDelayInSec)
            : base(obj)
        {
            // The cast requires obj to be a UnityGameObject; any other TestableGameObject makes it
            // throw InvalidCastException.
            var unityObject = (UnityGameObject) obj;
            _animator = new UnityAnimator(unityObject.obj);
            _controller = new UnityCharacterController(unityObject.obj);
            _audioSource = new UnityAudioSource(unityObject.obj);
            _stealthMode = new StealthModeController(unityObject.obj);

            // Parenting makes the anchor move with the hero; its transform is then exposed as
            // AnchorBillboardPoint.
            anchorBillboardPoint.transform.Parent = Obj.transform;
            AnchorBillboardPoint = anchorBillboardPoint.transform;

            ThrowDelayInSec = throwDelayInSec;
        }

        public GameObject UnityObject
        {
            get { return ((UnityGameObject) Obj).obj; }
        }

        public IUnityTransform Transform
        {
            get { return Obj.transform; }
        }

        public Transform UnityTransform
        {
            get { return Obj.transform.ToUnityTransform(); }
        }

        public IUnityAnimator Animator
        {
            get { return _animator; }
        }

        public IUnityAudioSource AudioSource
        {
            get { return _audioSource; }
        }

        /// <summary>
        /// Stays null unless a subclass constructor assigns it.
        /// </summary>
        public IUnityTransform ShootPoint { get; protected set; }

        public IUnityTransform AnchorBillboardPoint { get; protected set; }

        public float ThrowDelayInSec { get; private set; }

        public ICharacterController CharacterController { get { return _controller; } }

        public IStealthMode StealthMode { get { return _stealthMode; } }

        public QuaneRelRoomActor Actor { get; private set; }

        /// <summary>
        /// Reads through Actor, so it throws NullReferenceException until Configure has set one.
        /// </summary>
        public bool IsLocal
        {
            get { return Actor.IsLocal; }
        }

        public int CharacterClassId
        {
            get { return Actor.Info.Character.ClassId; }
        }

        public bool Melee
        {
            get { return Actor.Info.Character.Class.Melee; }
        }

        public void Configure(QuaneRelRoomActor actor)
        {
            Actor = actor;
        }
    }
}
