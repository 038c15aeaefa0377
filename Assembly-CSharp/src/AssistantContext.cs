using EZData;
using UnityEngine;

/// <summary>
/// Data-binding context for the assistant; bound properties carry the message, transform and
/// visibility to the view.
/// </summary>
public class AssistantContext : Context
{
	private GameObject _assistantGO;
	
	public AssistantContext() : base() {}
	
	// описываем поля контекста
	
	private readonly Property<string> _privateMessageProperty = new Property<string>();
	public Property<string> MessageProperty {
		get { return _privateMessageProperty; }
	}
	
	public string Message {
		get { return MessageProperty.GetValue(); }
		set { MessageProperty.SetValue(value); }
	}
	
	private readonly Property<Transform> _privateAssistantTransformProperty = new Property<Transform>();
	public Property<Transform> AssistantTransformProperty {
		get { return _privateAssistantTransformProperty; }
	}
	
	public Transform AssistantTransform {
		get { return AssistantTransformProperty.GetValue(); }
		set { AssistantTransformProperty.SetValue(value); }
	}
	
	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	public Property<bool> VisibleProperty {
		get { return _privateVisibleProperty; }
	}
	
	public bool Visible {
		get { return VisibleProperty.GetValue(); }
		set { VisibleProperty.SetValue(value); }
	}
	
	public void Configure(GameObject go)
	{
		_assistantGO = go;
		// AssistantTransform is only set here, so SetAssistantPosition before Configure has no
		// transform to move.
		AssistantTransform = go.transform;
	}

	public void SetMessage(string message)
	{
		Message = message;
		Debug.LogFormat("[AssistantContext] SetMessage - message: {0}, gameObject: none", Message);
	}
	
	public void SetAssistantPosition(Vector3 position)
	{
		 // This is a world position; callers pass screen coordinates already converted from the
		 // viewport.
		 AssistantTransform.position = position;
	}

	public void Show()
	{
		// Визуальное состояние - видимость элемента (таким образом биндинг может сохранить состояние объекта в контексте).
		Visible = true;
		// Реальное состояние объекта - видимость элемента (GameObject).
		_assistantGO.SetActive(true);
	}
	
	public void Hide()
	{
		// Визуальное состояние - видимость элемента (таким образом биндинг может сохранить состояние объекта в контексте).
		Visible = false;
		// Реальное состояние объекта - видимость элемента (GameObject).
		_assistantGO.SetActive(false);
	}

	// Вообще объекты такого рода должны уничтожать в отдельных командах, и им достаточно просто вызвать команду.
	// Но пока отдельного сервиса для объекта здесь нет, поэтому будем делать это в ручную.
	public void Destroy()
	{
		// The context keeps its reference to the destroyed object, so Show or Hide after Destroy
		// act on a destroyed GameObject.
		GameObject.DestroyImmediate(_assistantGO);
	}
}
