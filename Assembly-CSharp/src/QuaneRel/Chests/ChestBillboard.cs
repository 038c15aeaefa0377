/*
 * A screen-space label that follows a chest and shows its lock state, unlock price and countdowns
 * through a ChestBillboardContainer. Each instance is parented under the scene's ChestsUI object
 * and starts with every panel hidden. SetData stores the chest, its lock time and its status in
 * bindable properties and picks the matching panel. SetTimeTillAvailable only passes text on,
 * while SetTimeTillNextChest runs its own one-second countdown. Deativate and OnDestroy stop that
 * countdown.
 */
namespace QuaneRel.Chests
{
    using System;
    using Db.Model.Entities;
    using EZData;
    using UniRx;
    using UnityEngine;
    using Uniject;
    using Uniject.Impl;
    using Common.Shared;

    public class ChestBillboard : TestableComponent
    {
        /// <summary>
        /// The scene lookups below are cached in statics shared by every billboard, and each lookup
        /// runs again only while its cached value is null.
        /// </summary>
        private static Transform _billboardRoot;
        private static Camera _camera;
        private static RectTransform _canvasRect;

        private readonly ChestBillboardContainer _container;

        private TimeSpan _timeLeftSpan;
        /// <summary>
        /// Holds only the next-chest countdown. The time-till-available countdown is run by Chest,
        /// which pushes each value in.
        /// </summary>
        private IDisposable _timerDisposable = Disposable.Empty;
        private TimeSpan _tick = TimeSpan.FromSeconds(1);

        public ChestBillboard([Resource("GameEntities/Chests/chestBillboard")] TestableGameObject obj) : base(obj)
        {
            var unityGameObject = (obj as UnityGameObject);
            // Setting the parent and then resetting the scale keeps the billboard at unit scale
            // under the ChestsUI root.
            unityGameObject.obj.transform.parent = BillboardRoot;
            unityGameObject.obj.transform.localScale = Vector3.one;
            this._container = unityGameObject.obj.GetComponent<ChestBillboardContainer>();
            this._container.SetInvisible();
        }

        private static Transform BillboardRoot
        {
            get
            {
                if (_billboardRoot == null)
                {
                    _billboardRoot = GameObject.Find("ChestsUI").transform;
                }
                return _billboardRoot;
            }
        }

        private static Camera Camera
        {
            get
            {
                if (_camera == null)
                {
                    var cameras = UnityEngine.Object.FindObjectsOfType<Camera>();
                    foreach (var cameraEntity in cameras)
                    {
                        if (cameraEntity.name == "camera")
                        {
                            // If several cameras carry this name, the last one returned wins.
                            _camera = cameraEntity;
                        }
                    }
                }
                return _camera;
            }
        }

        private static RectTransform CanvasRect
        {
            get
            {
                if (_canvasRect == null)
                {
                    _canvasRect = GameObject.Find("CanvasMain").GetComponent<RectTransform>();
                }
                return _canvasRect;
            }
        }

        public void SetPosition(Vector3 position)
        {
            // Viewport coordinates run from 0 to 1, so scaling by the canvas size and subtracting
            // half gives an offset from the canvas centre. On a 1920x1080 canvas, viewport (0.5,
            // 0.5) maps to (0, 0) and (1, 0) maps to (960, -540).
            Vector2 vec = new Vector2((Camera.WorldToViewportPoint(position).x)*CanvasRect.sizeDelta.x - CanvasRect.sizeDelta.x*0.5f, (Camera.WorldToViewportPoint(position).y)*CanvasRect.sizeDelta.y - CanvasRect.sizeDelta.y*0.5f);
            this.Obj.transform.LocalPosition = vec;
        }

        public void SetData(UserChest userChest, ChestLockStatusType status)
        {
            this.UserChest = userChest;
            this.RemainUnlockTime = userChest.TimeLock;
            Status = status;

            // Only these three statuses change the panel. Any other status leaves the previous
            // panel showing.
            switch (Status)
            {
                case ChestLockStatusType.Availible:
                    {
                        this._container.SetUnlocked();
                        break;
                    }

                case ChestLockStatusType.Locked:
                    {
                        this._container.SetLocked();
                        break;
                    }

                case ChestLockStatusType.Unlocking:
                    {
                        this._container.SetUnlocking(this.UserChest.ChestType.GoldToOpen);
                        break;
                    }
            }
        }

        public void SetTimeTillAvailable(TimeSpan time)
        {
            // Only the text changes, so it is visible only while the Unlocking panel is active.
            this._container.SetTimeTillUnlock(time);
        }

        public void SetTimeTillNextChest(TimeSpan time, TextAnchor alignment)
        {
            this._container.SetAnnouncing();
            this._container.SetTimeTillNextChest(time);
            this._container.SetAlignment(alignment);

            this._timeLeftSpan = time;
            this._timerDisposable.Dispose();
            // Replaces any earlier countdown. It stops on the first tick that goes below zero, so
            // from 3 seconds the text reads 2, 1, 0 and then one second below zero before it
            // stops.
            this._timerDisposable = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                this._timeLeftSpan = this._timeLeftSpan.Subtract(this._tick);
                this._container.SetTimeTillNextChest(this._timeLeftSpan);
                if (_timeLeftSpan.TotalSeconds < 0)
                {
                    this._timerDisposable.Dispose();
                }
            });
        }

        public void Deativate()
        {
            // Hides all four panels and stops the next-chest countdown. The billboard stays in its
            // slot and can be shown again by SetData or SetTimeTillNextChest.
            this._timerDisposable.Dispose();
            this._container.SetInvisible();
        }

        public override void OnDestroy()
        {
            // Stops the next-chest countdown so its ticks no longer reach the container after
            // destruction.
            this._timerDisposable.Dispose();
        }

        /// <summary>
        /// Each pair below is a bindable property plus a plain accessor that reads and writes
        /// through it.
        /// </summary>
        private readonly Property<DateTime?> _privateRemainUnlockTimeProperty = new Property<DateTime?>();
        public Property<DateTime?> RemainUnlockTimeProperty
        {
            get
            {
                return this._privateRemainUnlockTimeProperty;
            }
        }

        public DateTime? RemainUnlockTime
        {
            get
            {
                return this.RemainUnlockTimeProperty.GetValue();
            }
            set
            {
                this.RemainUnlockTimeProperty.SetValue(value);
            }
        }

        private readonly Property<int> _privateUnlockCrystalPriceProperty = new Property<int>();
        public Property<int> UnlockCrystalPriceProperty
        {
            get
            {
                return this._privateUnlockCrystalPriceProperty;
            }
        }

        public int UnlockCrystalPrice
        {
            get
            {
                return this.UnlockCrystalPriceProperty.GetValue();
            }
            set
            {
                this.UnlockCrystalPriceProperty.SetValue(value);
            }
        }

        private readonly Property<UserChest> _privateUserChestProperty = new Property<UserChest>();
        public Property<UserChest> UserChestProperty
        {
            get
            {
                return this._privateUserChestProperty;
            }
        }

        public UserChest UserChest
        {
            get
            {
                return this.UserChestProperty.GetValue();
            }
            set
            {
                this.UserChestProperty.SetValue(value);
            }
        }

        private readonly Property<ChestLockStatusType> _privateStatusProperty = new Property<ChestLockStatusType>();
        public Property<ChestLockStatusType> StatusProperty
        {
            get
            {
                return this._privateStatusProperty;
            }
        }

        public ChestLockStatusType Status
        {
            get
            {
                return this.StatusProperty.GetValue();
            }
            set
            {
                this.StatusProperty.SetValue(value);
            }
        }
    }
}
