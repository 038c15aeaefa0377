/*
 * Central bindable context for the tutorial UI. It holds the current assistant and backlight
 * contexts, the free-tap button flag, and a splash context, and each method forwards to the
 * matching held object. AssistantHelper fills Assistant and Backlight through ConfigureAssistant
 * and ConfigureBacklight when it creates the prefabs. Until then, every assistant or backlight
 * call dereferences null. A free tap posts FullscreenTapMessage on the global bus.
 */
using EZData;
using UnityEngine;
using QuaneRel.Chests;
using UnityClient.Messaging;
using UnityClient.UI;

public class TutorialContext : Context
{
	/// <summary>
	/// The splash context is created with this context and never replaced, so splash calls work
	/// before any prefab exists.
	/// </summary>
	private TutorialSplashContext _tutorialSplash = new TutorialSplashContext();
	
	public TutorialContext() : base() {}

	
	private readonly Property<AssistantContext> _privateAssistantProperty = new Property<AssistantContext>();
	public Property<AssistantContext> AssistantProperty {
		get { return _privateAssistantProperty; }
	}
	
	public AssistantContext Assistant {
		get { return AssistantProperty.GetValue(); }
		set { AssistantProperty.SetValue(value); }
	}
	
	private readonly Property<BacklightContext> _privateBacklightProperty = new Property<BacklightContext>();
	public Property<BacklightContext> BacklightProperty {
		get { return _privateBacklightProperty; }
	}
	
	public BacklightContext Backlight {
		get { return BacklightProperty.GetValue(); }
		set { BacklightProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateButtonVisibleProperty = new Property<bool>();
	public Property<bool> ButtonVisibleProperty {
		get { return _privateButtonVisibleProperty; }
	}
	
	public bool ButtonVisible {
		get { return ButtonVisibleProperty.GetValue(); }
		set { ButtonVisibleProperty.SetValue(value); }
	}
	
	public TutorialSplashContext TutorialSplash {
		get { return _tutorialSplash; }
	}
	
	
	public void ConfigureAssistant(AssistantContext assistant)
	{
		// Only replaces the reference. When switching types, AssistantHelper destroys the old
		// assistant through DestroyAssistant first.
		Assistant = assistant;
	}
	
	public void ConfigureBacklight(BacklightContext backlight)
	{
		Backlight = backlight;
	}

	public void ShowAssistant()
	{
		Assistant.Show();
	}
	
	public void HideAssistant()
	{
		Assistant.Hide();
	}

	public void SetAssistantPosition(Vector3 position)
	{
		Assistant.SetAssistantPosition(position);
	}

	public void SetMessageToAssistant(string message)
	{
		Assistant.SetMessage(message);
	}

	public void DestroyAssistant()
	{
		// After destruction, Assistant still points at the destroyed context until the next
		// ConfigureAssistant.
		Assistant.Destroy();
	}

	public void ShowBacklight()
	{
		Backlight.Show();
	}
	
	public void HideBacklight()
	{
		Backlight.Hide();
	}
	
	public void SetBacklightPosition(Vector3 position)
	{
		Backlight.SetPosition(position);
	}

	public void SetBacklightScaleTo(float scaleTo)
	{
		Backlight.SetScaleTo(scaleTo);
	}

	public void SetBacklightScaleTo(Vector3 scaleTo)
	{
		Backlight.SetScaleTo(scaleTo);
	}

	public void SetBacklightScaleFrom(float scaleFrom)
	{
		Backlight.SetScaleFrom(scaleFrom);
	}

	public void SetBacklightAnimationDuration(float duration)
	{
		Backlight.SetDuration(duration);
	}

	public void ResetBacklight()
	{
		Backlight.Reset();
	}

	public void StartBacklightAnimation()
	{
		Backlight.StartAnimation();
	}

	public void DestroyBacklight()
	{
		// Backlight likewise still refers to its context after destruction, until
		// ConfigureBacklight replaces it.
		Backlight.Destroy();
	}

	public void OnFreeTap()
	{
		// Posted with this context as sender, for whatever tutorial listeners are subscribed to
		// full-screen taps.
		MessageBus.Global.Post(this, new FullscreenTapMessage());
		Debug.LogFormat("[TutorialContext] OnFreeTap - OK");
	}

	public void SetFreeTapButtonVisability(bool isVisible)
	{
		// Only sets the bindable flag. No GameObject is touched here.
		ButtonVisible = isVisible;
	}

	public void PrepareSplash(TutorialSplashContext.SplashType splashType)
	{
		TutorialSplash.PrepareSplash(splashType);
	}
	
	public void ShowSplash()
	{
		TutorialSplash.ShowSplash();
	}
	
	public void HideSplash()
	{
		TutorialSplash.HideSplash();
	}
}
