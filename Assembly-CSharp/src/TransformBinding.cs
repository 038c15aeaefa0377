using UnityEngine;

/// <summary>
/// Binding that hands its own transform to the Transform property its Path names, so the context
/// can place and read the view.
/// </summary>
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
