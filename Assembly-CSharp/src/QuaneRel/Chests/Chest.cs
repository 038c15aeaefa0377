/*
 * Drives one chest model in the world and keeps its screen billboard in step with it. The
 * constructor takes the billboard for the chest's slot from ChestBillboardManager, applies the
 * current lock status, trims the model down to its skin and subscribes to ObserveCamera point
 * clicks. Destroy removes that subscription and stops the countdown. SetData maps the status to
 * animator parameters and the opening effect, and SetTimeTillAvailable runs a one-second countdown
 * that switches the chest to Availible at zero. Clicks that raycast onto the chest's own transform
 * publish it through ChestManager.ChestDetailsOpened.
 */
namespace QuaneRel.Chests
{
    using System;
    using System.Linq;
    using Common.Shared;
    using Db.Model.Entities;
    using UniRx;
    using UnityEngine;
    using Uniject;
    using Uniject.Impl;

    public class Chest : TestableComponent
    {
        public UserChest UserChest { get; private set; }
        public ChestLockStatusType Status;

        private Animator _animationController;
        private GameObject _chestOpenVFX;

        private readonly ChestManager _chestManager;
        private readonly ChestBillboard _billboard;

        private TimeSpan _timeLeftSpan;

        private IDisposable _timerDisposable = Disposable.Empty;
        private TimeSpan _tick = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Open sets this, so later unlocked states no longer show the waiting effect.
        /// </summary>
        private bool _opened;

        private static Camera _camera;
        /// <summary>
        /// The camera is found once by object name and cached in a static shared by all chests. If
        /// several cameras match, the last one found wins. If none matches, the search runs again
        /// on every access.
        /// </summary>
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
                            _camera = cameraEntity;
                        }
                    }
                }
                return _camera;
            }
        }

        public Chest([Resource("GameEntities/Chests/Chest")] TestableGameObject obj, ChestManager chestManager, UserChest userChest, ChestBillboardManager billboardManager) : base(obj)
        {
            this._chestManager = chestManager;
            this.UserChest = userChest;

            this._animationController = (obj as UnityGameObject).obj.GetComponent<Animator>();
            // ChestBillboardManager.Configure must have run first, because the slot index reads
            // its list directly.
            this._billboard = billboardManager.GetChestBillboard(userChest.SlotIndex);
            this._billboard.SetData(userChest, _chestManager.GetChestStatus(userChest));

            this._chestOpenVFX = obj.transform.FindChild("FX_Chest_Waitopen").ToUnityTransform().gameObject;
            // SetData also passes the status to the billboard, so the billboard receives it twice
            // during construction.
            SetData(userChest, this._chestManager.GetChestStatus(userChest));

            EnableChestSkinByName(userChest.ChestType.Name);

            ObserveCamera.singleton.OnPointClick += this.OnMouseDown;
        }

        private void OnMouseDown()
        {
            // Every current touch is tested, so one point-click event with several fingers on the
            // chest can open the details more than once.
            foreach (var touch in Input.touches)
            {
                ClickOnChest(touch.position);
            }
        }

        public bool Vibrate()
        {
            if (this._animationController == null) return false;

            this._animationController.SetTrigger("Vibrate");
            return true;
        }

        private void ClickOnChest(Vector3 position)
        {
            var ray = Camera.ScreenPointToRay(position);
            var hitInfo = default(RaycastHit);
            if (UnityEngine.Physics.Raycast(ray, out hitInfo))
            {
                // Only a collider on the chest's root transform matches. A collider on a child
                // object has a different instance id.
                if (hitInfo.collider.transform.GetInstanceID() == this.Obj.transform.ToUnityTransform().GetInstanceID())
                {
                    ShowDetails();
                }
            }
        }

        public void SetData(UserChest userChest, ChestLockStatusType status)
        {
            this.UserChest = userChest;
            Status = status;

            // Statuses other than these three leave the model unchanged, but the billboard is
            // still updated below.
            switch (Status)
            {
                case ChestLockStatusType.Availible:
                {
                    Locked(false);
                    break;
                }

                case ChestLockStatusType.Locked:
                {
                    Locked(true);
                    break;
                }

                case ChestLockStatusType.Unlocking:
                {
                    StartUnlocking();
                    break;
                }
            }

            this._billboard.SetData(userChest, status);
        }

        public void SetTimeTillAvailable(TimeSpan time)
        {
            // A zero span is ignored and leaves any running countdown untouched.
            if (time == TimeSpan.Zero)
            {
                return;
            }
            this._timeLeftSpan = time;
            this._billboard.SetTimeTillAvailable(this._timeLeftSpan);
            // This immediate call already subtracts one tick. For 10 seconds the billboard shows
            // 10, then 9 at once, and the chest turns Availible about nine seconds later. If
            // Status is not Unlocking, the call instead stops the old timer, and the new interval
            // stops on its first tick.
            UpdateTimer();
            this._timerDisposable.Dispose();
            this._timerDisposable = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                UpdateTimer();
            });
        }

        /// <summary>
        /// Stops itself once the status is no longer Unlocking. At zero or below it switches to
        /// Availible, which also refreshes the billboard.
        /// </summary>
        private void UpdateTimer()
        {
            if (this.Status != ChestLockStatusType.Unlocking)
            {
                this._timerDisposable.Dispose();
                return;
            }

            this._timeLeftSpan = this._timeLeftSpan.Subtract(this._tick);
            this._billboard.SetTimeTillAvailable(this._timeLeftSpan);
            if (_timeLeftSpan.TotalSeconds <= 0)
            {
                this._timerDisposable.Dispose();
                SetData(this.UserChest, ChestLockStatusType.Availible);
            }
        }

        public void ShowDetails()
        {
            this._chestManager.ChestDetailsOpened.OnNext(UserChest);
        }

        public void SetPosition(Vector3 position, Quaternion rotation)
        {
            this.Obj.transform.LocalRotation = rotation;
            this.Obj.transform.LocalPosition = position;
            this._billboard.SetPosition(Obj.transform.Position);
        }

        private void EnableChestSkinByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Normalises the type name for matching, so "Wooden Chest" and "wooden_chest" both
            // become "woodenchest".
            name = name.ToLower().Replace("_", string.Empty).Replace(" ", string.Empty).Trim();

            var chestUIRoot1 = Obj.transform.FindChild("chests:atlas_01").ToUnityTransform();
            DeactivateChildrenExceptNamed(chestUIRoot1, name);

            var chestUIRoot2 = Obj.transform.FindChild("chests:atlas_02").ToUnityTransform();
            DeactivateChildrenExceptNamed(chestUIRoot2, name);
        }

        private void DeactivateChildrenExceptNamed(Transform root, string name)
        {
            // Children whose names contain the normalised name are left in their current state,
            // not activated.
            for (var i = 0; i < root.childCount; i++)
            {
                var child = root.GetChild(i);
                if (!child.name.Contains(name))
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        public void StartUnlocking()
        {
            this._chestOpenVFX.SetActive(false);
            this._animationController.SetBool("Unlocking", true);
        }

        public void Open(bool destroy = true)
        {
            // Recorded before anything else so that Locked cannot turn the effect back on later.
            this._opened = true;
            this._chestOpenVFX.SetActive(false);
            this._billboard.Deativate();
            this._animationController.SetTrigger("Open");
            if (destroy)
            {
                Destroy();
            }
        }

        public void Hide(bool destroy = true)
        {
            this._animationController.SetTrigger("Hide");
            if (destroy)
            {
                // Destruction happens one second after the Hide trigger, rather than at once as in
                // Open.
                Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
                {
                    Destroy();
                });
            }
        }

        private void Locked(bool status)
        {
            // The waiting effect shows only for an unlocked chest that has not been opened.
            this._chestOpenVFX.SetActive(!status && !_opened);
            this._animationController.SetBool("IsLocked", status);
        }

        public void Destroy()
        {
            this._timerDisposable.Dispose();
            // Pairs with the subscription in the constructor. Without it, the singleton's event
            // would keep calling into a destroyed chest.
            ObserveCamera.singleton.OnPointClick -= this.OnMouseDown;
            Obj.Destroy();
        }
    }
}
