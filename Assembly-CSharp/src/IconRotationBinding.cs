/*
 * Data binding for a Quaternion property at Path. Bind finds the property in its context and
 * subscribes to it, Unbind unsubscribes and drops it, and each change resets the transform's world
 * rotation to identity.
 */
using EZData;
using UnityEngine;

public class IconRotationBinding : NguiBinding
{
	Property<Quaternion> _rotation;

	Transform _cachedTr;
	Transform _parent;

	public override void Awake()
	{
		base.Awake();

		_cachedTr = GetComponent<Transform>();
		_parent = _cachedTr.parent;
	}

	protected override void Unbind()
	{
		base.Unbind();
		if (_rotation != null)
		{
			_rotation.OnChange -= OnChange;
			_rotation = null;
		}
	}

	protected override void Bind()
	{
		base.Bind();

		var dataContext = GetContext(Path);
		if (dataContext == null)
		{
			Debug.LogWarning("NguiRotation.UpdateBinding - context is null");
			return;
		}

		_rotation = dataContext.FindProperty<Quaternion>(Path, this);
		if (_rotation != null)
		{
			_rotation.OnChange += OnChange;
		}
	}

	protected override void OnChange()
	{
		base.OnChange();

		if (_rotation != null)
		{
            // This sets the world rotation, so the icon stays unrotated whatever rotation its
            // parents carry.
            _cachedTr.rotation = Quaternion.identity;
		}
	}
}
