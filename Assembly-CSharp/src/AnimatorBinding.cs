using UnityEngine;

/// <summary>
/// Binding that hands the view's Animator to the Animator property its Path names, so the context
/// can play the view's animations.
/// </summary>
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
