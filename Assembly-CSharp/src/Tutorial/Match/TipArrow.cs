/*
 * Wraps the arrow prefab loaded from GameEntities/arrow as a world marker, hidden by moving it far
 * above the scene rather than deactivating it; the child Circle can be toggled per Show call.
 */
using UnityEngine;
using Uniject;

namespace Tutorial.Match
{
    public class TipArrow : TestableComponent
    {
        public TipArrow(
            [Resource("GameEntities/arrow")] TestableGameObject obj) : base(obj)
        {
            Obj.name = "TipArrow";
            _circle = Obj.transform.FindChild("Circle").ToUnityTransform().gameObject;
            Hide();
        }

        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
                // Setting false moves the object to y = 1000; setting true keeps the current
                // position, so Show places it afterwards.
                Obj.transform.Position = !value ? new Vector3(0, 1000f, 0) : Obj.transform.Position;
            }
        }

        private bool _active;
        private GameObject _circle;

        public void Show(Vector3 targetPos, bool showCircle = true)
        {
            Active = true;
            Obj.transform.Position = targetPos;
            _circle.SetActive(showCircle);
        }

        public void Hide()
        {
            Active = false;
        }
    }
}
