/*
 * Carries a talent that follows the pointer during a drag, binding a nested TalentContext, a
 * visibility flag and a Unity Transform whose position is moved directly. SetData fills and shows
 * the carrier, Move repositions only the Transform while dragging, and ClearData hides and resets
 * it.
 */
using EZData;
using QuaneRel.Db.Model.Entities;
using Ninject;
using UnityEngine;

namespace QuaneRel.Talents
{
    public class MovableTalentContext : EZData.Context
    {
        public readonly UniRx.ISubject<UserAbility> MoveFinished = new UniRx.Subject<UserAbility>();
        /// <summary>
        /// Holds the talent being carried; setting Talent writes through it.
        /// </summary>
        public readonly VariableContext<TalentContext> TalentEzVariableContext = new VariableContext<TalentContext>(null);

        private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();
        private readonly Property<bool> _privateVisibilityProperty = new Property<bool>();
        private readonly Property<int> _privateSortTokenProperty = new Property<int>();
        private readonly Property<Transform> _privateLocalTransformProperty = new Property<Transform>();

        public MovableTalentContext()
        {
        }

        /// <summary>
        /// Sets both the bound Position and the Transform position before attaching the talent.
        /// LocalTransform must already be assigned.
        /// </summary>
        public void SetData(TalentContext talentContext, Vector3 position)
        {
            Position = position;
            LocalTransform.position = position;
            SetData(talentContext);
        }

        public void SetData(TalentContext talentContext)
        {
            Talent = talentContext;
            // Visibility follows the talent, so passing null hides the carrier.
            Visibility = Talent != null;
        }

        /// <summary>
        /// Only the Transform moves; Position keeps the value from the last SetData or ClearData.
        /// </summary>
        public void Move(Vector3 position)
        {
            LocalTransform.position = position;
        }

        /// <summary>
        /// Hides the carrier and returns both positions to defaultPosition, which is the zero
        /// vector when omitted.
        /// </summary>
        public void ClearData(Vector3 defaultPosition = default(Vector3))
        {
            Talent = null;
            Visibility = false;
            Position = defaultPosition;
            LocalTransform.position = defaultPosition;
        }

        [Inject]
        public TalentContext Talent
        {
            get { return TalentEzVariableContext.Value; }
            set { TalentEzVariableContext.Value = value; }
        }

        #region MVVM properties

        public Property<Vector3> PositionProperty { get { return _privatePositionProperty; } }

        public Vector3 Position
        {
            get { return PositionProperty.GetValue(); }
            set { PositionProperty.SetValue(value); }
        }

        public Property<bool> VisibilityProperty { get { return _privateVisibilityProperty; } }

        public bool Visibility
        {
            get { return VisibilityProperty.GetValue(); }
            set { VisibilityProperty.SetValue(value); }
        }

        public Property<int> SortTokenProperty { get { return _privateSortTokenProperty; } }

        public int SortToken
        {
            get { return SortTokenProperty.GetValue(); }
            set { SortTokenProperty.SetValue(value); }
        }

        public Property<Transform> LocalTransformProperty { get { return _privateLocalTransformProperty; } }

        public Transform LocalTransform
        {
            get { return LocalTransformProperty.GetValue(); }
            set { LocalTransformProperty.SetValue(value); }
        }

        #endregion
    }
}
