/*
 * Runs the tutorial's on-screen helpers. It builds an assistant prefab and a highlight
 * ("backlight") prefab from the database and wraps each in a new data context bound through its
 * NguiDataContext. It hands both contexts to the shared TutorialContext, and every later show,
 * hide, move, scale or destroy call goes through that context. Highlight targets are
 * SearchingElement components, found by key, among talent collection or deck children, or from a
 * chest slot; their positions are turned into UI points before the backlight moves there.
 * Configure must have run before any assistant or backlight call, because all of them use the
 * stored TutorialContext.
 */
using EZData;
using UnityEngine;
using Ninject;
using QuaneRel.Lobby;
using QuaneRel.Chests;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Talents;
using UnityClient;
using UnityClient.TutorialSystem.Tutorial;
using System.Collections.Generic;
using System.Linq;
using UnityClient.UI;

public class AssistantHelper : MonoSingleton<AssistantHelper>
{
	[SerializeField]
	private AssistantDataBase _assistantDB;
	[SerializeField]
	private Transform _parentForAssistant;
	[SerializeField]
	private Transform _parentForBacklight;
	[SerializeField]
	private Transform _talentsCollectionParent;
	[SerializeField]
	private Transform _talentsDeckParent;
	
	/// <summary>
	/// Live assistant instance and its type. A null instance makes PrepareAssistant create one of
	/// any type. Destroying resets the type to None.
	/// </summary>
	private GameObject _assistant;
	private AssistantPrefabType _currentAssistantType = AssistantPrefabType.None;
	private GameObject _backlight;
	private BacklightPrefabType _currentBacklightType = BacklightPrefabType.None;
	
	private TutorialContext _tutorialContext;
	private TutorialManager _tutorialManager;
	private INetworkManager _networkManager;
	private ITalentReminderInfo _talentReminder;
	private TalentScreen _talentScreen;
	private TalentService _talentService;
	private IKernel _kernel;
	
	/// <summary>
	/// Placeholders that CheckMesasgeForReplace swaps for the hero's localized name or the user's
	/// nickname before the text reaches the assistant.
	/// </summary>
	private const string _HERO_NAME_KEYWORD = "<heroname>";
	private const string _USER_NAME_KEYWORD = "<username>";

	public IKernel Kernel {
		get { return _kernel; }
	}

	public TutorialContext TutorialCntxt {
		get { return _tutorialContext; }
	}
	
	// Ручная инициализация  
	// потому что компоненты загружаются из бандлов асинхронно.
	public void Configure(TutorialContext tutorialContext, TutorialManager tutorialManager)
	{
		// The manager gets this helper back, so it can drive the assistant and backlight methods
		// below.
		_tutorialContext = tutorialContext;
		_tutorialManager = tutorialManager;
		_tutorialManager.Configure(this);
		Debug.Log("[AssistantHelper]  - Configure - OK");
	}
	
	public void InitKernel(IKernel kernel)
	{
		_kernel = kernel;
	}
	
	protected override void OnAwake() {
	}

	protected override void OnStart()
	{
		// Both are resolved from the container, and Configure runs only when both are non-null.
		// Otherwise _tutorialContext stays unset until Configure is called from outside, and every
		// assistant or backlight method here would dereference null.
		TutorialContext tc = IoC.Ioc.Resolve<TutorialContext>();
		TutorialManager tm = IoC.Ioc.Resolve<TutorialManager>();

		_networkManager = NetworkManager.Instance;
		_talentReminder = IoC.Ioc.Resolve<BadgeCounterReminder>();
		_talentScreen = IoC.Ioc.Resolve<TalentScreen>();
		_talentService = IoC.Ioc.Resolve<TalentService>();
		
		if (tc != null && tm != null)
		{
			Configure(tc, tm);
		}
	}

	// Update is called once per frame
	void Update () {


		if (Input.GetKeyDown(KeyCode.T))
		{
		}
	}
	
	private void StartTutorial()
	{
		if (_tutorialManager.IsNeedToShowTutorial())
		{
			_tutorialManager.StartTutorial();
		}
	}
	
	public void PrepareAssistant(AssistantPrefabType type)
	{
		// Three cases: no assistant creates one, a different type destroys the old one and creates
		// the new one, and the same type leaves the existing instance untouched.
		if(_assistant == null)
		{
			CreateAssistant(type);
		}
		else if(_currentAssistantType != type)
		{
			DestroyCurrentAssistant();
			CreateAssistant(type);
		}
	}
	
	public void ShowAssistantWithText(string message)
	{
		// Placeholders are substituted first, then the text is set and the assistant shown, so the
		// shown text is always the substituted one.
		message = CheckMesasgeForReplace(message);
		_tutorialContext.SetMessageToAssistant(message);
		_tutorialContext.ShowAssistant();
	}
	
	private string CheckMesasgeForReplace(string message)
	{
		// Only one kind of placeholder is handled per call. A message containing <heroname> has
		// every <heroname> replaced and any <username> left as written.
		if(message.Contains(_HERO_NAME_KEYWORD))
		{
			message = ReplaceHeroName(message);
		} 
		else if(message.Contains(_USER_NAME_KEYWORD)) 
		{
			message = ReplaceUserName(message);
		}

		return message;
	}
	
	private string ReplaceHeroName(string message)
	{
		// The localization key is built from the selected character's class id. For example, class
		// id 3 gives HERO_ID_3_FULLNAME. The localized result is upper-cased before it replaces
		// every <heroname> occurrence.
		string heroName = Language.Get("HERO_ID_" + _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId + "_FULLNAME", "localization").ToUpper();
		string newMessage = message.Replace(_HERO_NAME_KEYWORD, heroName);
		return newMessage;
	}
	
	private string ReplaceUserName(string message)
	{
		string userName = _networkManager.Client.User.DbEntity.Nickname;
		string newMessage = message.Replace(_USER_NAME_KEYWORD, userName);
		return newMessage;
	}
	
	public void SetAssistantPosition(Vector3 position)
	{
		if(_assistant == null)
		{
			Debug.LogError("[AssistantHelper] SetAssistantPosition - assistant is null");
			return;
		}

		// The argument is read as viewport coordinates (0..1 per axis) and converted to
		// main-camera screen pixels. For example, (0.5, 0.5, 0) on a 1920x1080 screen becomes
		// (960, 540, 0).
		Vector3 uiPos = Camera.main.ViewportToScreenPoint(position);
		_tutorialContext.SetAssistantPosition(uiPos);
	}
	
	public void HideAssistant()
	{
		_tutorialContext.HideAssistant();
	}
	
	public void DestroyAssistant()
	{
		DestroyCurrentAssistant();
	}
	
	private void CreateAssistant(AssistantPrefabType type)
	{
		GameObject prefab = _assistantDB.GetAssistantPrefab(type);
		// GetAssistantPrefab returns null when the database has no entry for the type, and Unity's
		// Instantiate throws on a null original.
		_assistant = Instantiate(prefab, _parentForAssistant) as GameObject;
		
		AssistantContext assistantCntxt = new AssistantContext();
		NguiDataContext ndc = _assistant.GetComponent<NguiDataContext>();
		// The new context is bound to the prefab's NguiDataContext before Configure gives it the
		// GameObject, so Show, Hide and position calls can reach the instance.
		ndc.SetContext(assistantCntxt);
		
		assistantCntxt.Configure(_assistant);

		_tutorialContext.ConfigureAssistant(assistantCntxt);        
		// Every newly created assistant starts hidden. Its type is recorded last, after the
		// context is wired into TutorialContext.
		_tutorialContext.HideAssistant();
		_currentAssistantType = type;
	}
	
	private void DestroyCurrentAssistant()
	{
		// The GameObject is destroyed through the context, which holds it. Clearing the local
		// fields then lets the next PrepareAssistant create a fresh instance.
		_tutorialContext.DestroyAssistant();
		// текущий ассистент уже не должен существовать
		// но NGUI образцы отлавливают ссылку.
		_assistant = null;
		_currentAssistantType = AssistantPrefabType.None;
	}
	
	public void PrepareBacklight(BacklightPrefabType type)
	{
		// Same create, replace or keep rule as PrepareAssistant, applied to the backlight.
		if(_backlight == null)
		{
			CreateBacklightByType(type);
		}
		else if(_currentBacklightType != type)
		{
			DestroyBacklight();
			CreateBacklightByType(type);
		}
	}
	
	public void BacklightElement(string elementKey)
	{
		// A key with no scene element yields null, which HighlightElement logs and ignores.
		SearchingElement searchingElement = ElementFinderOnScene.Instance.GetElement(elementKey);
		HighlightElement(searchingElement, elementKey);
	}
	
	private void HighlightElement(SearchingElement searchingElement, string elementKey)
	{
		if(searchingElement == null)
		{
			Debug.LogErrorFormat("[AssistantHelper] HiglightElement - cann't find any element with key: {0}", elementKey);
			return;
		}

		// если элемент контроллера найден, вытаскиваем дополнительную информацию

		Camera camera = TutorialHelpers.FindCamera(searchingElement.CameraTag);
		// There are three paths. A UI element with a camera tag is projected through that camera.
		// A UI element without a tag is measured from its RectTransform; the cast is null when the
		// transform is not one. A non-UI object is projected from world space through the tagged
		// camera.
		Vector3 position = searchingElement.IsItUIElement 
			? (!string.IsNullOrEmpty(searchingElement.CameraTag)
						? TutorialHelpers.GetUIPositionOfScreenObjectUI(searchingElement.transform, camera)
						: TutorialHelpers.GetUIPositionOfObjectUI(searchingElement.transform as RectTransform))
			: TutorialHelpers.GetUIPositionOfReal(searchingElement.transform, camera);

		HighlightByPosition(position);
	}

	private void HighlightByPosition(Vector3 position)
	{
		Debug.LogFormat("[AssistantHelper] HighlightByPosition - position: {0}", position);

		// Reset runs before the move, show and start, so each new highlight begins its animation
		// from the reset state.
		_tutorialContext.ResetBacklight();
		_tutorialContext.SetBacklightPosition(position);
		_tutorialContext.ShowBacklight();
		_tutorialContext.StartBacklightAnimation();
	}

	/// <summary>
	/// Отбеливает любой слот сундука с сундуком. Используется во время тута, когда сундуки еще не начаты.
	/// </summary>
	/// <param name="shiftedPos">Vector3.zero допускается. Смещение в координатах UI камеры.</param>
	public void BacklightChestSlotWithChest(Vector3 shiftedPos)
	{
		ChestScreen cs = IoC.Ioc.Resolve<ChestScreen>();
		// Asks for a slot that currently holds a chest. A null result means no chest is placed,
		// and nothing is highlighted.
		ChestSlot slot = cs.GetChestSlotWithChest (false);
		if (slot == null)
		{
			Debug.LogErrorFormat("[AssistantHelper] BacklightChestSlotWithChest - cann't find any chest in slots");
			return;
		}
		
		Camera mainCam = Camera.main;
		// The chest's world transform is projected through the main camera, then shiftedPos is
		// added in UI units. For example, projected (400, 300, 0) plus (0, 50, 0) highlights (400,
		// 350, 0).
		Vector3 position = TutorialHelpers.GetUIPositionOfReal(slot.Chest.Obj.transform.ToUnityTransform(), mainCam);
		HighlightByPosition (position + shiftedPos);
	}
	
	public void BacklightDynamicElement(string elementKey, SearchingElement.DynamicalElementType elementType)
	{
		// Same as BacklightElement, but the lookup also uses the dynamic element type.
		SearchingElement searchingElement = ElementFinderOnScene.Instance.GetDynamicalElement(elementKey, elementType);
		HighlightElement(searchingElement, elementKey);
	}
	
	public void HideBacklight()
	{
		_tutorialContext.HideBacklight();
	}
	
	public void DestroyBacklight()
	{
		_tutorialContext.DestroyBacklight();
		// текущий ассистент уже не должен существовать
		// но NGUI образцы отлавливают ссылку.
		_backlight = null;
		_currentBacklightType = BacklightPrefabType.None;
	}
	
	public void SetBacklightScaleTo(float scaleTo)
	{
		// The scale and duration setters only forward to the backlight context, so a backlight
		// must already exist.
		_tutorialContext.SetBacklightScaleTo(scaleTo);
	}

	public void SetBacklightScaleTo(Vector3 scaleTo)
	{
		_tutorialContext.SetBacklightScaleTo(scaleTo);
	}
	
	public void SetBacklightScaleFrom(float scaleFrom)
	{
		_tutorialContext.SetBacklightScaleFrom(scaleFrom);
	}
	
	public void SetBacklightDuration(float duration)
	{
		_tutorialContext.SetBacklightAnimationDuration(duration);
	}
	
	private void CreateBacklightByType(BacklightPrefabType type)
	{
		GameObject prefab = _assistantDB.GetBacklightPrefab(type);
	 	// As with the assistant, a missing database entry gives a null prefab, and the instance
	 	// starts hidden once wired into TutorialContext.
	 	_backlight = Instantiate(prefab, _parentForBacklight) as GameObject;
		
		BacklightContext backlightCntxt = new BacklightContext();
		NguiDataContext ndc = _backlight.GetComponent<NguiDataContext>();
		ndc.SetContext(backlightCntxt);
		
		backlightCntxt.Configure(_backlight);

		_tutorialContext.ConfigureBacklight(backlightCntxt);        
		_tutorialContext.HideBacklight();
		_currentBacklightType = type;
	}
	
	public void HiglightUnlockedTalent(string elementKey, bool findInChild)
	{
		// Ищем разлоченные таланты
		System.Collections.Generic.List<int> unlockedTalents = _talentReminder.CurrentHeroUnlockedTalentList;

		// -1 marks "no unlocked talent". A null or empty list keeps it at -1, because a null Count
		// compares as false.
		int unlockedTalentId = -1;

		// берем первый подходящий
		if (unlockedTalents?.Count > 0) unlockedTalentId = unlockedTalents [0];
		
		// Ищем в коллекции номер таланта
		EZData.Collection<InteractableTalentContext> allTalents = _talentScreen.CollectionTalents;
		int talentIndex = -1;
		// если нашелся подходящий таланта
		if (unlockedTalentId > -1)
		{
			// The search matches any id in the unlocked list, not only the first one. For example,
			// unlocked [12, 7] against collection ids [5, 7, 12] stops at index 1.
			for (int i = 0; i < allTalents.Count; ++i)
			{
				InteractableTalentContext talentContext = allTalents.GetItem(i);
				int? abilityId = talentContext.Talent.UserAbility.AbilityId;
				// A null ability id never matches.
				bool isTalentNeedToHighlight = unlockedTalents.Any(unlockedTalent => unlockedTalent == abilityId && abilityId != null);

				if (isTalentNeedToHighlight)
				{
					talentIndex = i;
					break;
				}
			}
		}

		// With no unlocked talent or no match, the first child is highlighted.
		if (talentIndex < 0)
		{
			talentIndex = 0;
		}
		
		// The collection index is used as a child index, so the order of children under
		// _talentsCollectionParent must follow CollectionTalents. GetComponentInChildren also
		// checks the child itself and may return null.
		SearchingElement searchingElement = _talentsCollectionParent.GetChild(talentIndex).GetComponentInChildren<SearchingElement>();
		HighlightElement(searchingElement, elementKey);

		Debug.LogFormat("[AssistantHelper] HiglightUnlockedTalent - elementKey: {0}, index: {1}, searchingElement:{2}", elementKey, talentIndex, searchingElement);
	}
	
	public void HighlightUpgradeTalentOnDeck(string elementKey, bool findOnChildren)
	{
		// Takes the first upgradable equipped talent in dictionary enumeration order.
		// AbilityId.Value throws when that entry has no id.
		Dictionary<int, UserAbility> equippedChars = _talentService.GetEquippedTalentsForClass();
		int talentIdNeedToUpgrade = -1;
		foreach(var charData in equippedChars)
		{
			if(_talentService.CanBeUpgraded(charData.Value))
			{
				talentIdNeedToUpgrade = charData.Value.AbilityId.Value;
				break;
			}
		}
		
		EZData.Collection<InteractableTalentContext> curTalents = _talentScreen.DeckTalents;
		int talentIndex = -1;
		// если нашелся талант, который нужно прокачать
		
		for(int i = 0; i < curTalents.Count; ++i)
		{
			InteractableTalentContext talentContext = curTalents.GetItem(i);
			int? abilityId = talentContext.Talent.UserAbility.AbilityId;
			// When nothing is upgradable, the target id stays -1. No deck entry then matches
			// unless its id is -1, and nothing is highlighted.
			if(abilityId == talentIdNeedToUpgrade && abilityId != null)
			{
				talentIndex = i;
				break;
			}
		}

		if(talentIndex > -1) {
			SearchingElement[] searchingElements = _talentsDeckParent.GetChild(talentIndex).GetComponentsInChildren<SearchingElement>();
			// With findOnChildren false, the component on the deck child itself is used. With
			// true, the last SearchingElement returned for the child and its descendants is used.
			SearchingElement searchingElement = findOnChildren == false ? _talentsDeckParent.GetChild(talentIndex).GetComponent<SearchingElement>() : searchingElements[searchingElements.Length - 1];
			HighlightElement(searchingElement, elementKey);			
		}
	}
	
	public void SetFreeTapButtonVisability(bool isVisible)
	{
		_tutorialContext.SetFreeTapButtonVisability(isVisible);
	}

	public void PrepareSplashScreen(TutorialSplashContext.SplashType splashType)
	{
		_tutorialContext.PrepareSplash(splashType);
	}
	
	public void ShowSplash() 
	{
		_tutorialContext.ShowSplash();
	}

	public void HideSplash()
	{
		_tutorialContext.HideSplash();
	}
	
	public void StartFirstBattle()
	{
		LobbyContext screenController = IoC.Ioc.Resolve<LobbyContext>();
		// Nothing starts when the lobby context does not resolve. Initialize is called before
		// StartTutorialMatch.
		if (screenController != null)
		{
			screenController.Initialize();
			screenController.StartTutorialMatch();
		}
	}

	public void ShowUserUpdateOrSetNamePopup()
	{
		UserNamePurchaserPopup popup = IoC.Ioc.Resolve<UserNamePurchaserPopup>();

		if (popup != null)
		{
			popup.Initialize();
			popup.ShowPopup();
		}
	}
	
	public void ShowFirstBattleChestRewardPopup()
	{
	}

	public void EquipUserTalents()
	{
		// Random talents are equipped, then the talent screen is rebuilt so it shows them.
		if(_talentService != null) {
			_talentService.EquipRandomTalents();
			_talentScreen.InitTalents();
		}
	}

	public void SetNeedToRaiseEvent(bool value)
	{
		_talentService.SetNeedToRaiseEvent(value);
	}
	
	public void SetInteractable(string elementKey, InteractableType type, bool isInteractable)
	{
		SearchingElement searchingElement = ElementFinderOnScene.Instance.GetElement(elementKey);
		// An unknown key is skipped without logging, unlike the highlight lookups.
		if(searchingElement != null)
		{
			InteractableHelpers.SetInteractable(searchingElement.transform, type, isInteractable);
		}
	}

    /// <summary>
    /// Метод для получения стартового набора игрока 
    /// </summary>
    public void GetUserTutorialSupply()
    {
        // Only sends the request to the master service; this method returns nothing.
        _networkManager.Client.MasterService.GetChestTutorialSupply();
    }
}
