/*
 * Drives the daily bonus popup: it builds one cell per bonus day from server static data, marks
 * each cell as collected, today, next or future, and sends the collect request when today's cell
 * is selected. The constructor works out the current day and binds the shared visibility,
 * animation and position properties to the bottom popup jumper. On the first frame after the user
 * is loaded, Update offers the comeback bonus or else auto-shows the popup once per server day.
 * Show builds the cells on first use, refreshes them and enqueues the popup. Collecting clears the
 * static pending day and shows the rewards in the collected popup.
 */
using System;
using System.Linq;
using EZData;
using Iesi.Collections.Generic;
using QuaneRel.Client;
using static QuaneRel.Client.MasterService;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.Utils;
using Ninject;
using Ninject.Parameters;
using UnityClient;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Contexts.MenuContext.Popup;
using Tutorial;

namespace QuaneRel.Context
{
	public class DailyBonusContext : global::EZData.Context, IVisible, UnityClient.Common.IUpdatable, IQueablePopup, IDisposable
	{
		private readonly INetworkManager _networkManager;
		private readonly global::PopupJumper _popupJumperBottom;
		private readonly RewardParser _parser;

		/// <summary>
		/// The second colour has alpha 100 of 255, so collected cells are drawn half transparent.
		/// </summary>
		private static Color white = new Color32(255, 255, 255, 255);
		private static Color opaque_white = new Color32(255, 255, 255, 100);

		private readonly Color availableColor = white;
		private readonly Color collectedColor = opaque_white;

		/// <summary>
		/// Set on the first time the popup becomes visible, so the centring on today's cell happens
		/// only once per instance.
		/// </summary>
		private bool _init;
		private bool _cellsCreated;
		private float _shownTime;
		/// <summary>
		/// Set once in Update when the user entity first becomes available; TryAutoShow refuses to
		/// show anything until then.
		/// </summary>
		private bool _clientInited;

		/// <summary>
		/// One-based day of the current cycle; cell index is currentDay - 1.
		/// </summary>
		private int currentDay;

		private UICenterOnChild centerer;

		private bool _loadingCells;
		private bool recenter;

		public DailyBonusContext(INetworkManager networkManager, global::ShadowPopup shadowPopup, RewardParser parser, [Named("Bottom")] global::PopupJumper popupJumperBottom)
		{
			SimpleLogger.Logger.Log("DB: Constructor START");
			_networkManager = networkManager;
			_parser = parser;
			_popupJumperBottom = popupJumperBottom;
			shadowPopup.Register(this);

			// A positive BonusDayNumber means a bonus is pending for that day. Otherwise the
			// user's last collected day is used, and 1 is the last fallback, so currentDay is
			// always at least 1 after this block.
			currentDay = NetworkManager.BonusDayNumber;
			SimpleLogger.Logger.Log("DB: currentDay = " + currentDay);
			if (currentDay <= 0) {
				currentDay = _networkManager.Client.User.DbEntity.LastDailyBonusDay;
				SimpleLogger.Logger.Log("DB: currentDay = last active day = " + currentDay);
				if (currentDay <= 0) {
					Debug.LogError("DB: currentDay =  " + currentDay);
					currentDay = 1;
				}
			}

			// A non-positive pending day means nothing is left to collect today. CollectBonus sets
			// the value to -1 after a successful collect.
			CollectedToday = NetworkManager.BonusDayNumber <= 0;
			
			// The jumper gets these same property objects, so setting Visible, Animation or
			// Position here drives its animation directly.
			_popupJumperBottom.VisibleProperty = VisibleProperty;
			_popupJumperBottom.AnimationProperty = AnimationProperty;
			_popupJumperBottom.PositionProperty = PositionProperty;
			VisibleProperty.OnChange += visibleProperty_OnChange;
			Bonuses.OnSelectionChange += OnSelectionChanged;



			SimpleLogger.Logger.Log("DB: Constructor FINISH");
		}

		[Inject]
		public global::CollectedPopup CollectedPopup { get; set; }

		[Inject]
		public global::DialogPopup DialogPopup { get; set; }

		[Inject]
		public global::HeaderContext Header { get; set; }

		/// <summary>
		/// On the first showing this centres the scroll view on today's cell, which needs its
		/// GameObject to be already bound. It then plays the in or out animation, and resets
		/// _shownTime and recenter later through MenuViewModel.Schedule.
		/// </summary>
		private void visibleProperty_OnChange()
		{
			if (Visible)
			{
				if (!_init)
				{
					_init = true;
					if (Bonuses.Count == 0)
					{
						Debug.LogError("DB: Bonuses.Count = 0");
					}
					else
					{
						// GetItem is indexed by currentDay - 1, so this assumes currentDay does
						// not exceed the number of cells.
						var go1 = Bonuses.GetItem(currentDay - 1).BindedGameObject;
						if (go1 == null)
						{
							Debug.LogError("DB: Bonuses.GetItem(currentDay - 1).BindedGameObject == null");
						}
						else
						{
							var centerOnClick = go1.GetComponent<CenterOnClick>();
							if (centerOnClick == null)
							{
								Debug.LogError("DB: Bonuses.GetItem(currentDay - 1).BindedGameObject.GetComponent<CenterOnClick>() == null");
							}
							else
							{
								centerOnClick.Center();
							}
						}
					}
				}
				_popupJumperBottom.DoMove("popups.dailyBonuses.in");

				MenuViewModel.Instance.Schedule(() =>
				{
					_shownTime = 0;
					recenter = true;
				}, 1000);
			}
			else
			{
				_popupJumperBottom.DoHide(false, "popups.dailyBonuses.out");
			}
		}

		[Inject]
		public HeroesScreenContext HeroScreen { get; set; }

		[Inject]
		public HeroesNotificationHandler HeroesNotificationHandler { private get; set; }

		/// <summary>
		/// Rebuilds Bonuses from the server array, where index 0 is skipped and array index i
		/// becomes day i at cell index i - 1. Missing or null days get generated placeholders, so
		/// at least 30 cells always exist afterwards.
		/// </summary>
		private void CreateCells()
		{
			SimpleLogger.Logger.Log("DB: Create cells");

			if (Visible)
			{
				// The loading indicator is cleared again in Update once the first and last cells
				// have GameObjects.
				LoadingManager.singleton.SetLoading(true);
			}

			var bonuses = _networkManager.Client.StaticData.DailyBonuses.ToArray();
			SimpleLogger.Logger.Log("DB: received " + (bonuses.Length - 1) + " bonuses");

			int i;
			Bonuses.Clear();

			// 1. Fill bonusesContext with received bonuses aside from null bonuses
			for (i = 1; i < bonuses.Length; i++)
			{
				if (bonuses[i] == null)
				{
					Bonuses.Add(new BonusContext(FakeBonus(i), this, _networkManager.Client, _parser));
					Debug.LogError("Daily bonus with index #" + i + " is corrupted (null). Fake is generated");
					SimpleLogger.Logger.Log("Daily bonus with index #" + i + " is corrupted (null). Fake is generated");
					continue;
				}
				Bonuses.Add(new BonusContext(bonuses[i], this, _networkManager.Client, _parser));
			}

			// 2. Fill BonusesContext with fake bonuses if they are not enough (< 30)
			if (bonuses.Length - 1 < 30)
			{
				for (; i <= 30; i++)
				{
					Bonuses.Add(new BonusContext(FakeBonus(i), this, _networkManager.Client, _parser));
				}
				Debug.LogError("FAKE: not enough server bonuses, " + (30 - (bonuses.Length - 1)) + " days have been generated");
				SimpleLogger.Logger.Log("FAKE: not enough server bonuses, " + (30 - (bonuses.Length - 1)) + " days have been generated");
			}

			_cellsCreated = true;
		}

		/// <summary>
		/// Builds a local placeholder from the day number only. Days divisible by 5 get one special
		/// reward, days with remainder 4 get a two-item chest, and all other days get 1 coin or 1
		/// gold.
		/// </summary>
		private DailyBonus FakeBonus(int day)
		{
			SimpleLogger.Logger.Log("DB: Faking bonus " + day);
			var bonus = new DailyBonus();
			bonus.Day = day;

			if (day % 5 == 0)
			{
				bonus.Reward = new Reward();
				// A float in 0..2.5 gives a 40% chance of an ability, 40% of slot time and 20% of
				// the next character unlock. The integer Range excludes its upper bound, hence 1
				// or 2.
				var rnd = UnityEngine.Random.Range(0f, 2.5f);
				if (rnd < 1f)
				{
					bonus.Reward.AbilityId = UnityEngine.Random.Range(1, 3); // [1 - 2]
				}
				else if (rnd < 2f)
				{
					bonus.Reward.AbilityBonusSlotTime = UnityEngine.Random.Range(1, 3); // [1 - 2]
				}
				else
				{
					bonus.Reward.NextCharacterUnlock = true;
				}
			}
			else if (day % 5 == 4)
			{
				bonus.ChestContent = new HashedSet<DailyBonusChestContent>();

				var chestContent = new DailyBonusChestContent();
				chestContent.Reward = new Reward();
				// Example: day 9 gives a chest of 90 coins plus 45 gold with a class id from 1 to
				// 9.
				chestContent.Reward.Coins = day * 10;
				bonus.ChestContent.Add(chestContent);

				chestContent = new DailyBonusChestContent();
				chestContent.Reward = new Reward();
				chestContent.Reward.Gold = day * 5;
				chestContent.Reward.UnlockClassId = UnityEngine.Random.Range(1, 10);
				bonus.ChestContent.Add(chestContent);
			}
			else
			{
				bonus.Reward = new Reward();

				var rnd = UnityEngine.Random.Range(0f, 2f);
				if (rnd < 1f)
				{
					bonus.Coins = 1;
					bonus.Gold = 0;
				}
				else
				{
					bonus.Gold = 1;
					bonus.Coins = 0;
				}
			}

			return bonus;
		}

		/// <summary>
		/// Returns true when it showed the comeback dialog, which makes Update skip the daily
		/// auto-show for that frame. The dialog is shown at most once per server day-of-year for
		/// each nickname, tracked in PlayerPrefs.
		/// </summary>
		private bool TryComeBackBonus()
		{
			SimpleLogger.Logger.Log("DB: TryComeBackBonus");
			var coins = _networkManager.Client.User.DbEntity.ComebackBonusCoins;
			var gold = _networkManager.Client.User.DbEntity.ComebackBonusGold;
			var date = _networkManager.Client.ServerUtcNow.DayOfYear;

			if (_networkManager.Client.User.DbEntity.HasComeBackBonus && !String.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname) && date != PlayerPrefs.GetInt(_networkManager.Client.User.DbEntity.Nickname + "_comeback_autoshow_date"))
			{
				DialogPopup.Init(() =>
				{
					// The amounts are read again from the user entity after the server confirms,
					// not taken from the coins and gold captured above.
					_networkManager.Client.MasterService.CollectComeBackBonus().OnReceived += res =>
					{
						if (res.HasResult && res.Result)
						{
							SimpleLogger.Logger.Log("Comeback bonus received");
							if (_networkManager.Client.User.DbEntity.ComebackBonusCoins > 0)
							{
								var coinsReward = _networkManager.Client.User.DbEntity.ComebackBonusCoins;
								CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Gold, RewardParser.GetSpriteBase(CollectedPopup.Item.Gold), "+ " + coinsReward));
								Header.Coins += coinsReward;
							}

							if (_networkManager.Client.User.DbEntity.ComebackBonusGold > 0)
							{
								var goldReward = _networkManager.Client.User.DbEntity.ComebackBonusGold;
								CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Crystals, RewardParser.GetSpriteBase(CollectedPopup.Item.Crystals), "+ " + goldReward));
								Header.Crystals += goldReward;
							}

							DialogPopup.ClosePopup();
							CollectedPopup.Show(false);
						}
					};
					return false;
				}, DialogPopup.ButtonColor.BLUE);
				// The captured coins and gold values only choose between the singular and plural
				// strings.
				DialogPopup.Show(Language.Get("DAILY_WELLCOME_BACK", "localization") + 
					(coins != 1 ? Language.Get("DAILY_COINS", "localization") : Language.Get("DAILY_COIN", "localization")) + " & " +
					(gold != 1 ? Language.Get("DAILY_GEMS", "localization") : Language.Get("DAILY_GEM", "localization")),
					true, Language.Get("COLLECT", "localization"));
				PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Nickname + "_comeback_autoshow_date", date);
				return true;
			}
			return false;
		}


		[Inject]
		public TutorialDataHandler TutorialDataHandler { get; set; }

		/// <summary>
		/// Shows the popup automatically only after tutorial phases 2 and 3 are complete, once the
		/// client is initialised, while a bonus is pending, and at most once per server day-of-year
		/// for each nickname.
		/// </summary>
		public void TryAutoShow()
		{
			if (TutorialDataHandler.IsPhase2Completed != PhaseResult.Completed || TutorialDataHandler.IsPhase3Completed != PhaseResult.Completed)
				return;

			SimpleLogger.Logger.Log("DB: TryAutoShow");
			if (!String.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname))
			{
				var date = _networkManager.Client.ServerUtcNow.DayOfYear;
				// The default of -1 never equals a DayOfYear (1..366), so a nickname with no
				// stored date always qualifies.
				if (_clientInited && NetworkManager.BonusDayNumber > 0 && date != PlayerPrefs.GetInt(_networkManager.Client.User.DbEntity.Nickname + "_daily_autoshow_date", -1))
				{
					Show();
					PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Nickname + "_daily_autoshow_date", date);
				}
			}
		}

		/// <summary>
		/// Cells are built lazily on the first call, and every call re-applies the day statuses.
		/// The popup is then enqueued instead of setting Visible directly, so PopupQueue decides
		/// when it appears.
		/// </summary>
		public void Show()
		{
			SimpleLogger.Logger.Log("DB: Show");

			if (Bonuses.Count == 0)
			{
				CreateCells();
				UpdateBonusesWithDayNumber(currentDay);
			}
			else
			{
				UpdateBonusesWithDayNumber(currentDay);
			}

			CollectedPopup.Close();

			ShowPopup();
		}

		/// <summary>
		/// Fills the shared info panel with the general description instead of a single bonus.
		/// </summary>
		public void About()
		{
			SimpleLogger.Logger.Log("DB: About");

			InfoIcon = "clp4";
			InfoName = Language.Get("MENU_BTN_DAILYBONUSES", "localization");
			InfoDescription = Language.Get("DAILY_INFO_DESCRIPTION", "localization");
			InfoVisible = true;
		}

		private void ShowBonusInfo(string icon, string name, string description)
		{
			SimpleLogger.Logger.Log("DB: Bonus Info");

			InfoIcon = icon;
			InfoName = name;
			InfoDescription = description;
			InfoVisible = true;
		}

		public void Close()
		{
			SimpleLogger.Logger.Log("DB: Close");

			ClosePopup();
		}

		public void CloseInfo()
		{
			SimpleLogger.Logger.Log("DB: Close Info");

			InfoVisible = false;
		}

		/// <summary>
		/// Colours and flags every cell relative to bonusDay, then fills the summary counters.
		/// Example with bonusDay = 5 and 30 cells: indices 0..3 are collected, index 4 is today,
		/// index 5 is next and gets the countdown, and indices 6..29 are plain available cells.
		/// </summary>
		public void UpdateBonusesWithDayNumber(int bonusDay)
		{
			SimpleLogger.Logger.Log("DB: Update db ui with day " + bonusDay + " (started)");

			int totalBonuses = Bonuses.Count;
			int i;

			// 1. Set collected bonuses to be yellow && with top-left checkmark
			for (i = 0; (i < (bonusDay - 1) && i < totalBonuses); i++)
			{
				Bonuses.GetItem(i).SetStatus(true).SetOpacity(collectedColor);
			}

			// 2. Set today's bonus status either to collectable or collected
			if (bonusDay - 1 < totalBonuses && bonusDay >= 1)
			{
				Bonuses.GetItem(bonusDay - 1).SetStatus(CollectedToday, true).SetOpacity(!CollectedToday ? availableColor : collectedColor);
			}

			// 3. Set next day bonus status to be available && update timer
			BonusContext nextBonus;
			// Bounds checks keep bonusDay = 0 or a day past the last cell from indexing outside
			// the collection.
			if (bonusDay < totalBonuses && bonusDay >= 0)
			{
				nextBonus = Bonuses.GetItem(bonusDay);
				nextBonus.SetStatus(false, false, true).SetOpacity(availableColor);

				// 3.1. Calc next bonus time
				CalcNextBonusTime(nextBonus);
			}

			// 4. All others set to be available
			for (i = bonusDay + 1; i < totalBonuses; i++)
			{
				Bonuses.GetItem(i).SetStatus(false).SetOpacity(availableColor);
			}

			// 5. Set remained days till new bonus combo starts
			int timeLeft;

			// timeLeft counts whole days until the cycle ends and is clamped to the number of
			// cells. A new cycle resets it to the full length; a missing end date leaves 999; an
			// end date in a past year gives -999.
			if (NetworkManager.NewDailyBonusCycle)
			{
				// on received message about new daily bonus cycle
				SimpleLogger.Logger.Log("DB: received new daily cycle start");
				timeLeft = totalBonuses;
			}
			else if (_networkManager.Client.User.DbEntity.DailyBonusCycleEndAt != null)
			{
				SimpleLogger.Logger.Log("DB: received next combo time " + _networkManager.Client.User.DbEntity.DailyBonusCycleEndAt);
				// on received info about cycle end date
				var endYear = _networkManager.Client.User.DbEntity.DailyBonusCycleEndAt.Value.Year;
				if (endYear > DateTime.Today.Year) // new year
				{
					// For an end in a later year this adds the length of a year to the end's
					// day-of-year: 366 when endYear is a leap year, else 365. Example: today is
					// day 360 of a common year and the end is day 10, giving 365 - 360 + 10 = 15
					// days.
					timeLeft = (365 + (DateTime.DaysInMonth(endYear, 2) - 28)) - DateTime.Today.DayOfYear +
					           _networkManager.Client.User.DbEntity.DailyBonusCycleEndAt.Value.DayOfYear;
					timeLeft = Mathf.Clamp(timeLeft, 0, totalBonuses);
				}
				else if (endYear == DateTime.Today.Year)
				{
					timeLeft = _networkManager.Client.User.DbEntity.DailyBonusCycleEndAt.Value.DayOfYear - DateTime.Today.DayOfYear;
					timeLeft = Mathf.Clamp(timeLeft, 0, totalBonuses);
				}
				else
				{
					timeLeft = -999;
				}


			}
			else
			{
				SimpleLogger.Logger.Log("DB: received no information of the daily cycle");
				// received no info :(
				timeLeft = 999;
			}

			// A value of 0 is shown as the few-hours text rather than "0 days".
			NewComboTimeLeft = timeLeft != 0 ? timeLeft + (timeLeft != 1 ? Language.Get("DAILY_DAYS", "localization") : Language.Get("DAILY_DAY", "localization")) : Language.Get("DAILY_FEW_HOURS", "localization");
			// Example: currentDay 5 with today not yet collected gives 4 collected; after
			// collecting it gives 5.
			CollectedCount = (currentDay < 1 ? 0 : currentDay - 1) + (!CollectedToday ? 0 : 1);
			// Example: timeLeft 10 with today uncollected gives 9 + 1 = 10 left. LeftCount is then
			// capped to 30 - CollectedCount, so 999 becomes 26 when 4 are collected. MissedCount
			// is what remains of the cell count: 30 - (4 + 10) = 16.
			var leftCount = ((timeLeft < 1 ? 0 : timeLeft - 1) + (CollectedToday ? 0 : 1));
			LeftCount = Mathf.Clamp(leftCount, 0, 30 - CollectedCount);
			MissedCount = Mathf.Clamp(totalBonuses - (CollectedCount + LeftCount), 0, 30);

			SimpleLogger.Logger.Log("DB: Update db ui with day " + bonusDay + " (finished)");
		}

		/// <summary>
		/// Counts the minutes until the next server UTC midnight. Example: 21:15 gives 1440 - 1275
		/// = 165, which is shown as "Next: 2h 45m". Whole hours omit the minutes part.
		/// </summary>
		private void CalcNextBonusTime(BonusContext _nextBonus)
		{
			var now = _networkManager.Client.ServerUtcNow;
			var timeout = 1440 - (now.Hour * 60 + now.Minute);
			_nextBonus.NextTimeout = timeout != 0 ? "Next: " + timeout / 60 + "h " + ((timeout = (timeout % 60)) != 0 ? (timeout % 60) + "m" : string.Empty) : "Next: now";
		}

		/// <summary>
		/// Runs each frame. The first branch fires once, on the first frame where the user entity
		/// exists.
		/// </summary>
		public void Update()
		{
			if (!_clientInited && _networkManager.Client.User != null)
			{
				_clientInited = true;
				if (!TryComeBackBonus())
				{
					TryAutoShow();
				}
			}

			// Loading ends when there are no cells, or when both the first and last cells are
			// bound to GameObjects.
			if (Visible && (Bonuses.Count == 0 || (Bonuses.GetItem(Bonuses.Count - 1).BindedGameObject != null && Bonuses.GetItem(0).BindedGameObject != null)))
			{
				LoadingManager.singleton.SetLoading(false);
			}

			if (!Visible)
				return;
		}

		/// <summary>
		/// Sends the collect request, and all changes happen in the reply. The current cell is
		/// marked collected, CollectedToday is set, and the static pending day is set to -1 so
		/// later constructors and TryAutoShow see nothing pending. The popup then closes and the
		/// collected popup is filled.
		/// </summary>
		public void CollectBonus()
		{
			SimpleLogger.Logger.Log("DB: Colllect bonus");
			_networkManager.Client.MasterService.CollectDailyBonus().OnReceived += res =>
			{
				if (res.HasResult)
				{
					SimpleLogger.Logger.Log("DB: collect bonus approved");
					// 1. mark to be collected in context
					var bonus = Bonuses.GetItem(currentDay - 1);
					bonus.Collected = true;
					CollectedToday = true;
					NetworkManager.BonusDayNumber = -1;

					// 2. hide the Daily bonuses screen
					Close();

					// 3. show 'Collected!' popup
					var info = Bonuses.GetItem(currentDay - 1).Info;
					var showPopup = false;
					if (info.Coins > 0)
					{
						// The displayed amounts come from DailyBonusCalculator using the bonus day
						// and the user level, not from info.Coins or info.Gold, which only decide
						// whether a line is added.
						CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Gold, RewardParser.GetSpriteBase(CollectedPopup.Item.Gold), "+ " + _networkManager.Client.StaticData.DailyBonusCalculator.CalculateCoins(info.Day, _networkManager.Client.User.DbEntity.Level)));
						showPopup = true;
					}
					if (info.Gold > 0)
					{
						CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Crystals,RewardParser.GetSpriteBase(CollectedPopup.Item.Crystals), "+ " + _networkManager.Client.StaticData.DailyBonusCalculator.CalculateGold(info.Day, _networkManager.Client.User.DbEntity.Level)));
						showPopup = true;
					}
					// For chest days the sources are tried in turn: the local chest contents, the
					// local reward, the response chest, the response main reward, the response
					// bonus chest and the response bonus reward. The chain stops at the first
					// source that produces any items, and class unlocks are applied for every
					// source tried.
					if (info.ChestContent != null && !info.ChestContent.IsEmpty)
					{
						var atLeastOne = false;
						foreach (var chestContent in info.ChestContent)
						{
							// The second argument is true only when the bonus has neither coins
							// nor gold.
							var rewards = _parser.Parse(chestContent.Reward, !(info.Coins > 0 || info.Gold > 0));
							CollectedPopup.AddItems(rewards);
							TryUnlockClass(chestContent.Reward);
							if (!atLeastOne && rewards.Length > 0)
							{
								atLeastOne = true;
							}
						}

						if (!atLeastOne)
						{
							var rewards = _parser.Parse(info.Reward, !(info.Coins > 0 || info.Gold > 0));
							CollectedPopup.AddItems(rewards);
							TryUnlockClass(info.Reward);
							atLeastOne = rewards.Length > 0;
						}

						if (!atLeastOne)
						{
							var rewards = _parser.Parse(res.Result.ChestContent, !(info.Coins > 0 || info.Gold > 0));
							CollectedPopup.AddItems(rewards);
							TryUnlockClass(res.Result.ChestContent);
							atLeastOne = rewards.Length > 0;
						}

						if (!atLeastOne)
						{
							var rewards = _parser.Parse(res.Result.MainReward, !(info.Coins > 0 || info.Gold > 0));
							CollectedPopup.AddItems(rewards);
							TryUnlockClass(res.Result.MainReward);
							atLeastOne = rewards.Length > 0;
						}

						if (!atLeastOne && res.Result != null && res.Result.BonusInfo != null)
						{
							foreach (var chestContent in res.Result.BonusInfo.ChestContent)
							{
								var rewards = _parser.Parse(chestContent.Reward, !(info.Coins > 0 || info.Gold > 0));
								CollectedPopup.AddItems(rewards);
								if (!atLeastOne && rewards.Length > 0)
								{
									atLeastOne = true;
								}
								TryUnlockClass(chestContent.Reward);
							}
						}

						if (!atLeastOne && res.Result != null && res.Result.BonusInfo != null)
						{
							var rewards = _parser.Parse(res.Result.BonusInfo.Reward, !(info.Coins > 0 || info.Gold > 0));
							CollectedPopup.AddItems(rewards);
							TryUnlockClass(res.Result.BonusInfo.Reward);
							atLeastOne = rewards.Length > 0;
						}

						// The popup is shown when either a coin or gold line was added or any
						// chest source produced items.
						if (!showPopup)
						{
							showPopup = atLeastOne;
						}
					}
					else if (info.Reward != null)
					{
						var rewards = _parser.Parse(info.Reward, false);
						CollectedPopup.AddItems(rewards);
						TryUnlockClass(info.Reward);
						if (rewards.Length > 0)
						{
							showPopup = true;
						}
					}
					if (showPopup)
					{
						CollectedPopup.Show(false);
					}
				}
			};
		}

		/// <summary>
		/// A non-null UnlockClassId above zero unlocks that hero in the heroes grid and refreshes
		/// the hero menu notifications.
		/// </summary>
		private void TryUnlockClass(Reward reward)
		{
			if (reward != null && (reward.UnlockClassId ?? 0) > 0)
			{
				HeroScreen.HeroesGrid.UnlockHero(reward.UnlockClassId.Value);
				HeroesNotificationHandler.CheckHeroMenuNotifications();
			}
		}

		/// <summary>
		/// Selections are ignored until CreateCells has run. Selecting today's uncollected cell
		/// collects it. Selecting a future cell shows its info with the days remaining, for example
		/// 2 days when currentDay is 3 and day 5 is chosen. Past or already collected cells do
		/// nothing.
		/// </summary>
		private void OnSelectionChanged()
		{
			if (!_cellsCreated)
				return;
			if (Bonuses.SelectedIndex >= 0)
			{
				var current = Bonuses.SelectedItem;

				if (current.Day == currentDay && !current.Collected)
				{
					CollectBonus();
				}
				else if (current.Day > currentDay)
				{
					var desc = current.Description + string.Format(Language.Get("DAILY_SIGN_AND_COLLECT", "localization"), current.Day - currentDay, (current.Day - currentDay <= 1) ? Language.Get("DAILY_DAY", "localization") : Language.Get("DAILY_DAYS", "localization"));
					ShowBonusInfo(current.RewardSprite, current.Name, desc);
				}
			}
		}

		[Inject]
		public Assets.Scripts.Contexts.MenuContext.Popup.PopupQueue PopupQueue { get; set; }

		public void ShowPopup()
		{
			PopupQueue.AddToQueue(this);
		}

		/// <summary>
		/// Records the dismiss UI event before removing the popup from the queue, so every close
		/// through Close is logged.
		/// </summary>
		public void ClosePopup()
		{
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("message_dailybonus_dismiss");

			PopupQueue.RemoveFromQueue(this);
		}

		/// <summary>
		/// Detaches the visibility handler that the constructor attached.
		/// </summary>
		public void Dispose()
		{
			VisibleProperty.OnChange -= visibleProperty_OnChange;
		}

		private readonly Collection<BonusContext> _privateBonuses = new Collection<BonusContext>(true);

		public Collection<BonusContext> Bonuses
		{
			get { return _privateBonuses; }
		}

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

		public Property<bool> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			// Any change of visibility also hides the info panel.
			set
			{
				VisibleProperty.SetValue(value);
				InfoVisible = false;
			}
		}

		private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();

		public Property<Vector3> PositionProperty
		{
			get { return _privatePositionProperty; }
		}

		public Vector3 Position
		{
			get { return PositionProperty.GetValue(); }
			set { PositionProperty.SetValue(value); }
		}

		private readonly Property<string> _privateAnimationProperty = new Property<string>();

		public Property<string> AnimationProperty
		{
			get { return _privateAnimationProperty; }
		}

		public string Animation
		{
			get { return AnimationProperty.GetValue(); }
			set { AnimationProperty.SetValue(value); }
		}

		private readonly Property<string> _privateNewComboTimeLeftProperty = new Property<string>();

		public Property<string> NewComboTimeLeftProperty
		{
			get { return _privateNewComboTimeLeftProperty; }
		}

		public string NewComboTimeLeft
		{
			get { return NewComboTimeLeftProperty.GetValue(); }
			set { NewComboTimeLeftProperty.SetValue(value); }
		}

		private readonly Property<bool> _privateInfoVisibleProperty = new Property<bool>();

		public Property<bool> InfoVisibleProperty
		{
			get { return _privateInfoVisibleProperty; }
		}

		public bool InfoVisible
		{
			get { return InfoVisibleProperty.GetValue(); }
			set { InfoVisibleProperty.SetValue(value); }
		}

		private readonly Property<string> _privateInfoIconProperty = new Property<string>();

		public Property<string> InfoIconProperty
		{
			get { return _privateInfoIconProperty; }
		}

		public string InfoIcon
		{
			get { return InfoIconProperty.GetValue(); }
			set { InfoIconProperty.SetValue(value); }
		}

		private readonly Property<string> _privateInfoNameProperty = new Property<string>();

		public Property<string> InfoNameProperty
		{
			get { return _privateInfoNameProperty; }
		}

		public string InfoName
		{
			get { return InfoNameProperty.GetValue(); }
			set { InfoNameProperty.SetValue(value); }
		}

		private readonly Property<string> _privateInfoDescriptionProperty = new Property<string>();

		public Property<string> InfoDescriptionProperty
		{
			get { return _privateInfoDescriptionProperty; }
		}

		public string InfoDescription
		{
			get { return InfoDescriptionProperty.GetValue(); }
			set { InfoDescriptionProperty.SetValue(value); }
		}

		private readonly Property<bool> _privateCollectedTodayProperty = new Property<bool>();

		public Property<bool> CollectedTodayProperty
		{
			get { return _privateCollectedTodayProperty; }
		}

		public bool CollectedToday
		{
			get { return CollectedTodayProperty.GetValue(); }
			set { CollectedTodayProperty.SetValue(value); }
		}

		private readonly Property<int> _privateCollectedCountProperty = new Property<int>();

		public Property<int> CollectedCountProperty
		{
			get { return _privateCollectedCountProperty; }
		}

		public int CollectedCount
		{
			get { return CollectedCountProperty.GetValue(); }
			set { CollectedCountProperty.SetValue(value); }
		}

		private readonly Property<int> _privateLeftCountProperty = new Property<int>();

		public Property<int> LeftCountProperty
		{
			get { return _privateLeftCountProperty; }
		}

		public int LeftCount
		{
			get { return LeftCountProperty.GetValue(); }
			set { LeftCountProperty.SetValue(value); }
		}

		private readonly Property<int> _privateMissedCountProperty = new Property<int>();

		public Property<int> MissedCountProperty
		{
			get { return _privateMissedCountProperty; }
		}

		public int MissedCount
		{
			get { return MissedCountProperty.GetValue(); }
			set { MissedCountProperty.SetValue(value); }
		}
	}
}
