// The scene's view binding that hands the view's Animator to the context property its Path names.
using UnityEngine;

namespace Example
{
    public class AnimatorBinding : NguiBinding
    {
        protected override void Bind()
        {
            base.Bind();
            var context = GetContext(Path);
            var property = context == null ? null : context.FindProperty<Animator>(Path, this);
            if (property != null)
            {
                property.SetValue(GetComponent<Animator>());
            }
        }
    }
}
