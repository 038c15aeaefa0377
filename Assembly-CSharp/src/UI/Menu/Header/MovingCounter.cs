/*
 * Header counter that shows a number and drifts downward every frame once started. Run sets the
 * value, makes the counter visible and subscribes to UniRx's per-frame stream. Destroy disposes
 * that subscription.
 */
using System;
using EZData;
using UniRx;
using UnityClient.Unsorted;
using UnityEngine;

namespace UI.Menu.Header
{ 
    public class MovingCounter: Context, IDestoyable
    {
        float _speed = 1f;
        /// <summary>
        /// Starts as an empty disposable, so calling Destroy before Run does nothing.
        /// </summary>
        IDisposable _disposable = Disposable.Empty;

        readonly Property<int> _privateValueProperty = new Property<int>();
        readonly Property<Vector3> _privateLocalPositionProperty = new Property<Vector3>();
        readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<int> ValueProperty
        {
            get { return _privateValueProperty; }
        }

        public int Value
        {
            get { return ValueProperty.GetValue(); }
            set { ValueProperty.SetValue(value); }
        }

        public Property<Vector3> LocalPositionProperty
        {
            get { return _privateLocalPositionProperty; }
        }

        public Vector3 LocalPosition
        {
            get { return LocalPositionProperty.GetValue(); }
            set { LocalPositionProperty.SetValue(value); }
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public MovingCounter()
        {
        }

        public void Run(int value, float speed = 1f)
        {
            Value = value;
            Visible = true;
            _speed = speed;
            // Stores the new subscription in _disposable, which Destroy later disposes.
            _disposable = Observable.EveryUpdate().Subscribe(_ =>
            {
                // Moves _speed units per second, scaled by frame time: at speed 2 and 60 fps each
                // frame lowers y by about 0.033.
                LocalPosition -= Vector3.up * Time.deltaTime * _speed;
            });
        }

        public void Destroy()
        {
            _disposable.Dispose();
        }
    }
}
