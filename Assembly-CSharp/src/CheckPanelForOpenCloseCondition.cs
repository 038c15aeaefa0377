/*
 * Tutorial trigger condition that holds when every configured panel's visibility matches its
 * expected value. Each PanelVisiblePropertyCheckMessage on the global bus triggers a full re-check
 * with event raising on. The message's own panel and flag are only logged. The result goes to
 * RaiseCondition together with the caller's raiseEvent flag.
 */
using UnityEngine;
using UnityClient.TutorialSystem.Tutorial;
using UnityClient.Messaging;
using UnityClient.UI;
using System.Collections.Generic;
using Ninject;


public class CheckPanelForOpenCloseCondition : BaseTriggerCondition, IHandleMessage<PanelVisiblePropertyCheckMessage>
{
	/// <summary>
	/// Expected panel states, checked in list order. A null or empty list makes the condition
	/// false.
	/// </summary>
	public List<PanelOpenCloseData> PanelsChecker;
	
	public CheckPanelForOpenCloseCondition() : base()
	{
	}
	
	#region BaseCondition
	
	public void Handle (object sender, PanelVisiblePropertyCheckMessage message) 
	{
		Debug.LogFormat("[CheckPanelForOpenCloseCondition] Handle - OK, Panel: {0}, IsVisible: {1}", message.CheckPanel, message.CheckVisability);
        Check(true);
	}

	public override void Subscribe () 
	{
		Debug.LogFormat("[CheckPanelForOpenCloseCondition] Subscribe - OK");
		MessageBus.Global.Subscribe<PanelVisiblePropertyCheckMessage>(this);
	}
	public override void Unsubscribe () 
	{
		Debug.LogFormat("[CheckPanelForOpenCloseCondition] Unsubscribe - OK");
		MessageBus.Global.Unsubscribe<PanelVisiblePropertyCheckMessage>(this);
	}
	public override void Check (bool raiseEvent = true) 
	{	
		bool result = PanelsChecker != null && PanelsChecker.Count > 0;

		IVisibleProperty visibleProperty;
        // The checker is resolved from the kernel on every check and maps each panel type to its
        // visibility property.
        PanelOpenCloseChecker panelChecker =  _kernel.Get<PanelOpenCloseChecker>();
        // The loop is skipped when the guard above found PanelsChecker null or empty, so the
        // result stays false.
        for (int i = 0; result && i < PanelsChecker.Count; i++)
        {
            var curChecker = PanelsChecker[i];
            // Проверяем информацию о текущем состоянии "панели", запрашивая свойство "видимости"
            visibleProperty = panelChecker.GetVisiblePropertyByPanelType(curChecker.CheckPanel);
            // The check stops at the first mismatch. For example, two entries expecting visible
            // and hidden, with both panels visible, give true and then false, and false is raised.
            result = visibleProperty.VisibleProperty.GetValue() == curChecker.IsVisible;
            Debug.LogFormat("[CheckPanelForOpenCloseCondition] Inner Check for panel: {0}, IsVisible:{1}, result: {2}", 
                            curChecker.CheckPanel, curChecker.IsVisible, result);
            if (!result)
            {

                break;
            }
        }

		Debug.LogFormat("[CheckPanelForOpenCloseCondition] Check - OK, result: {0}", result);

		RaiseCondition(result, raiseEvent);
	}
	
	#endregion
}
