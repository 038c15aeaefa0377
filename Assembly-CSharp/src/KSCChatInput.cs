/*
 * Connects an NGUI input field to the network chat. Incoming messages arrive through the client's
 * chat event and are appended to the text list. Local text, typed directly or through the
 * touch-screen keyboard, has its symbols stripped and goes through the profanity check. It is then
 * echoed as "Me" and sent as a Global or Lobby message. Awake subscribes to the chat event only
 * when NetworkManager.Instance exists, and Dispose removes that subscription.
 */
using UnityEngine;
using QuaneRel.Events.Shared;
using QuaneRel.Client;
using System;

[RequireComponent(typeof(UIInput))]
/// <summary>
/// Very simple script providing a basic example of a chat implementation.
/// </summary>
public class KSCChatInput : MonoBehaviour, IDisposable
{
	public UITextList textList;
	UIInput mInput;
	bool sendMessage = false;
	const string RED = "[FF0000]";
	const string GREEN = "[00FF00]";
	const string BLUE = "[0000FF]";
	const string WHITE = "[FFFFFF]";

	QuaneRelClient _client;
	
	/// <summary>
	/// When true, messages are sent as Global and echoed with "-&gt;[all]"; when false, they are
	/// sent as Lobby and echoed with "-&gt;[team]". OnTypeChanged flips it.
	/// </summary>
	bool publicChatType = true;

	bool showKeyboard = true;

    TouchScreenKeyboard keyboard;

	Vector3 prevInputPos = Vector3.zero;

	void Awake ()
	{
		if(NetworkManager.Instance != null)
		{
			_client = NetworkManager.Instance.Client;
			_client.Chat.OnChatMessageReceived += chat_OnChatMessageReceived;
		}
		mInput = GetComponent<UIInput>();
		mInput.label.maxLineCount = 1;
	}

	void Start()
	{
		prevInputPos = mInput.transform.localPosition;
	}
	
	void chat_OnChatMessageReceived (ChatMessageEvent e)
	{
		ShowMessage(e.NickFrom, e.Message, e.Type);
	}
	
	public void SendChatMessage(string message)
	{
		if(!message.Equals(string.Empty))
		{
			_client.Chat.SendChatMessage(message, (publicChatType ? QuaneRel.ChatMessageType.Global : QuaneRel.ChatMessageType.Lobby));
		}
	}
	
	private void ShowMessage(string nickname, string message, QuaneRel.ChatMessageType type)
	{
		if(textList != null)
		{
			// Global messages get the RED nickname prefix, and every other type gets GREEN.
			if(type == QuaneRel.ChatMessageType.Global)
				textList.Add(RED + nickname + WHITE + " :" + message);
			else
				textList.Add(GREEN + nickname + WHITE + " :" + message);
		}
	}

	public void OnTypeChanged()
	{
		publicChatType = !publicChatType;
	}
	
	private void ShowKeyboard()
	{
		keyboard = TouchScreenKeyboard.Open(mInput.value, TouchScreenKeyboardType.Default, false, false, false, true);
		mInput.transform.localPosition = prevInputPos;
	}
	
	public void OnShowChatChanged()
	{
		// showKeyboard starts true, so the first call turns it false and opens nothing; the second
		// call opens the keyboard. OnSubmit also resets it to false, so the next call opens the
		// keyboard again.
		showKeyboard = !showKeyboard;

		if(showKeyboard) 
		{
			ShowKeyboard ();
			sendMessage = true;
		}
	}

	void Update()
	{
		// While a keyboard session is active, the keyboard text is mirrored into the input every
		// frame, and OnSubmit runs once the keyboard reports done.
		if(sendMessage)
		{
			if(showKeyboard)
			{
				mInput.value = keyboard.text;
			}

			if(keyboard.done)
			{
				OnSubmit();
				sendMessage = false;
			}
		}
	}

	public void OnSubmit ()
	{
		if(textList != null)
		{
			string text = NGUIText.StripSymbols(mInput.value);
			
			if (!string.IsNullOrEmpty(text))
			{
				ProfanityScript.Instance.Check(ref text);
				
				textList.Add(GREEN + "Me" + (publicChatType ? "->[all]" : "->[team]") + WHITE + " :" + text);
				mInput.value = string.Empty;
				mInput.isSelected = false;
					
				SendChatMessage(text);
				
				showKeyboard = false;
			}
		}
	}

	public void Dispose()
	{
		_client.Chat.OnChatMessageReceived -= chat_OnChatMessageReceived;
	}
}
