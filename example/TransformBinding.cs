// The scene's view binding that hands the view's Transform to the context property its Path names.
using UnityEngine;

namespace Example
{
    public class TransformBinding : NguiBinding
    {
        protected override void Bind()
        {
            base.Bind();
            var context = GetContext(Path);
            var property = context == null ? null : context.FindProperty<Transform>(Path, this);
            if (property != null)
            {
                property.SetValue(transform);
            }
        }
    }
}
