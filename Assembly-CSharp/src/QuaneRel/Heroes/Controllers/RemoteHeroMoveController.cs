/*
 * Smooths a remote hero's transform toward the last received network state. SetMoveData stores the
 * target position, rotation and velocity, snaps the transform across large gaps and restarts the
 * stopwatch. Each UpdateLocalMovement then extrapolates the target by velocity times the time
 * since that packet. It eases the horizontal and vertical parts toward the target separately,
 * slerps the rotation, and derives a signed turn value.
 */
using System.Diagnostics;
using QuaneRel.Client;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using Ninject;
using SlimMath;
using SlimMathExtensions;
using UnityClient.Unsorted;
using UnityEngine;
using Uniject;
using UniRx;
using UniRx.Triggers;
using Uniject.Impl;
using Object = UnityEngine.Object;
using ExitGames.Client.Photon.LoadBalancing;
using Random = UnityEngine.Random;
using QuaneRel.Client.Serialization;
using UnityClient.Heroes.Models;
using QuaneRel.Shared;

namespace QuaneRel.Heroes.Controllers
{
    public class RemoteHeroMoveController : AbstractHeroMoveController
    {
        private const float LerpPosition = 2;
        private const float LerpPositionVertical = 2;
        private const float LerpRotation = 5;
        private const float TeleportSqrDistance = 10;
        private Vector3 _newPos;
        private Quaternion _newRot;
        private Vector3 _velocity;
        private readonly Stopwatch _timeReceived = Stopwatch.StartNew();


        public RemoteHeroMoveController()
        {

        }

        #region Original

        public void SetMoveData(TransformData transformData, Vector3 velocity)
        {
            _velocity = velocity;
            _newPos = transformData.Position.ToUnityVector3();
            _newRot = transformData.Rotation.ToUnityQuaternion();


            // Gaps of at least the square root of 10, about 3.16 units, snap the transform
            // straight to the received position instead of gliding there.
            if ((_heroTr.Position - _newPos).sqrMagnitude >= TeleportSqrDistance)
                _heroTr.Position = _newPos;

            // Restarting the stopwatch makes the extrapolation measure time since this packet.
            _timeReceived.Reset();
            _timeReceived.Start();
        }

        public override void UpdateLocalMovement()
        {
            base.UpdateLocalMovement();

            var newMove = _newPos + CalcDistFromVel();

            var oldY = newMove.y;
            // With LerpPosition 2 at 60 frames per second, each step closes about 3.3% of the
            // remaining horizontal gap; height is lerped separately with LerpPositionVertical.
            newMove = Vector3.Lerp(NullY(_heroTr.Position), NullY(newMove), LerpPosition * Time.deltaTime);
            newMove.y = Mathf.Lerp(_heroTr.Position.y, oldY, LerpPositionVertical * Time.deltaTime);

            _heroTr.Position = newMove;

            _heroTr.Rotation = Quaternion.Slerp(_heroTr.Rotation, _newRot, LerpRotation * Time.deltaTime);

            UpdateRotation();
        }

        protected override void UpdateRotation()
        {
            var cross = Vector3.Cross(_heroTr.Rotation*Vector3.forward, _newRot*Vector3.forward);
            bool isRight = cross.y > 0;

            // The angle is the difference of yaw values, wrapped into -180..180 before the 20x scale.
            var currentAngle = Mathf.DeltaAngle(_newRot.eulerAngles.y, _heroTr.Rotation.eulerAngles.y);

            // Example: a 10-degree yaw gap gives 200, positive when cross.y is above zero and
            // negative otherwise.
            CurrentRotationAngle = isRight ? Mathf.Abs(currentAngle)*20 : -Mathf.Abs(currentAngle)*20;
        }

        private Vector3 NullY(Vector3 v)
        {
            v.y = 0;
            return v;
        }

        #endregion

        private Vector3 CalcDistFromVel()
        {
            // Velocity (2,0,0) with 250 ms since the last packet gives an offset of (0.5,0,0).
            return _velocity*(_timeReceived.ElapsedMilliseconds/1000f);
        }
    }
}
