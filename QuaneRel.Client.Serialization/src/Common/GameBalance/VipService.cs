/*
 * Works out a user's VIP rank and its expiry from fields stored on the user, and updates those
 * fields on match end, balance gain and expiry. GetVipRankStatus is the read path the other
 * methods build on, SetVipRank writes the rank number, set time and countdown fields, and
 * GetMaxAvailableVipRank picks the highest rank the balance reaches. An expirable rank keeps a
 * remaining countdown in seconds that runs only from VipCountdownStartAt onward.
 */
using System;
using System.Linq;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance
{
	public struct GetVipRankStatusResult
	{
		public struct VipRankExpiration
		{
			public DateTime ExpirationAt { get; }
			/// <summary>
			/// The countdown left at the moment of the query: the stored value minus any time
			/// already run since CountdownStartAt.
			/// </summary>
			internal TimeSpan CountdownValue { get; }
			internal DateTime CountdownStartAt { get; }


			public VipRankExpiration(DateTime expirationAt, DateTime countdownStartAt, TimeSpan countdownValue)
			{
				CountdownStartAt = countdownStartAt;
				CountdownValue = countdownValue;
				ExpirationAt = expirationAt;
			}
		}


		public VipRank Rank { get; }
		public VipRankExpiration? Expiration { get; }
		public DateTime SetAt { get; }		// Date when user has set rank


		public GetVipRankStatusResult(VipRank rank, DateTime setAt, VipRankExpiration? expiration)
		{
			Rank = rank;
			SetAt = setAt;
			Expiration = expiration;
		}
	}


	public class VipService : IVipRankRetriever
	{
		private readonly IBalanceData _staticData;


		public VipService(IBalanceData staticData)
		{
			_staticData = staticData;
			// GetVipRankStatus falls back to rank 0 for unknown or expired ranks, so it must
			// exist.
			if (!_staticData.VipRanks.ContainsKey(0))
			{
				throw new ArgumentException("Passed configuration doesn't have Vip Rank 0");
			}
		}


		public VipRank GetVipRank(User user, DateTime serverUtc)
		{
			return GetVipRankStatus(user, serverUtc).Rank;
		}

		public GetVipRankStatusResult GetVipRankStatus(User user, DateTime serverUtc)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			if (!_staticData.VipRanks.ContainsKey(user.LastSetVipRankNr))
			{
				return new GetVipRankStatusResult(_staticData.VipRanks[0], user.VipRankSetAt, null);
			}

			VipRank lastSetRank = _staticData.VipRanks[user.LastSetVipRankNr];

			// A null stored countdown marks a rank that does not expire.
			if (user.VipStoredCountdownS == null)
			{
				return new GetVipRankStatusResult(lastSetRank, user.VipRankSetAt, null);
			}
			

			var countdownValue = TimeSpan.FromSeconds(user.VipStoredCountdownS.Value);
			// Example: a start of 12:00 and 3600 s stored give an expiry of 13:00. At 12:20 the
			// rank is kept with 40 minutes left. At 13:01 the status falls back to rank 0, with
			// the expiry time as SetAt.
			DateTime expirationDate = user.VipCountdownStartAt + countdownValue;

			if (serverUtc > expirationDate)
			{
				return new GetVipRankStatusResult(_staticData.VipRanks[0], expirationDate, null);
			}

			// User has vip status now
			if (user.VipCountdownStartAt < serverUtc)
			{
				// Countdown is counting now
				countdownValue -= serverUtc - user.VipCountdownStartAt;
			}


			var expiration = new GetVipRankStatusResult.VipRankExpiration(
				expirationDate,
				user.VipCountdownStartAt,
				countdownValue
				);
			return new GetVipRankStatusResult(lastSetRank, user.VipRankSetAt, expiration);
		}


		/// <summary>
		/// Call on user on match end. Consider that match may start before this step and that serverUtcNow is the moment of MatchEnd
		/// </summary>
		/// <param name="user"></param>
		/// <param name="serverUtc"></param>
		public void ApplyMatchEndBonuses(User user, DateTime serverUtc)
		{
			GetVipRankStatusResult statusResult = GetVipRankStatus(user, serverUtc);

			VipRank maxAvailable = GetMaxAvailableVipRank(user);
			if (maxAvailable != null)
			{
				// The rank is only ever raised here. The status is read again so that the
				// countdown extended below belongs to the new rank.
				if ((statusResult.Rank == null || (statusResult.Rank.Nr < maxAvailable.Nr)))
				{
					SetVipRank(user, maxAvailable, serverUtc);
					statusResult = GetVipRankStatus(user, serverUtc);
				}
			}

			if (statusResult.Expiration != null)
			{
				// The countdown is frozen at its current remaining value and resumes only after
				// the extension period following this match.
				user.VipCountdownStartAt = serverUtc + TimeSpan.FromSeconds(_staticData.VipExpirationTimeExtensionByMatchS);
				user.VipStoredCountdownS = (int) statusResult.Expiration.Value.CountdownValue.TotalSeconds;
			}
		}

		public void SetVipRank(User user, VipRank rank, DateTime serverUtc)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			user.VipRankSetAt = serverUtc;
			user.LastSetVipRankNr = rank.Nr;
			// An expirable rank starts with a stored countdown of 1 second.
			user.VipStoredCountdownS = rank.Expirable ? 1 : (int?)null;

			if (user.VipStoredCountdownS == null)
			{
				user.VipCountdownStartAt = serverUtc;
			}
			else
			{
				// Find last played game
				DateTime lastTimeStamp = user.MatchResults
					.MaxByOrDefault(x => x.Id)
					?.Timestamp ?? user.RegistrationDate;

				lastTimeStamp += TimeSpan.FromSeconds(_staticData.VipExpirationTimeExtensionByMatchS);

				// If something went wrong and user has last game date in future
				user.VipCountdownStartAt = serverUtc >= lastTimeStamp
					? serverUtc
					: lastTimeStamp;

				user.VipCountdownStartAt = serverUtc + TimeSpan.FromSeconds(_staticData.VipExpirationTimeExtensionByMatchS);
			}
		}

		public void AddVipBalancePoints(User user, int delta, DateTime serverUtc)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}


			user.VipBalance += delta;

			VipRank newAvailableRank = GetMaxAvailableVipRank(user);
			// Because the check is >=, reaching the same rank again still calls SetVipRank, which
			// resets its set time and countdown.
			if (newAvailableRank.Nr >= GetVipRank(user, serverUtc).Nr)
			{
				SetVipRank(user, newAvailableRank, serverUtc);
			}							
		}

		private VipRank GetMaxAvailableVipRank(User user)
		{
			return _staticData.VipRanks.Values
				.Where(x => user.VipBalance >= x.RequiredBalance)
				.MaxByOrDefault(x => x.Nr);
		}

		public void ApplyVipOnIap(User user, DateTime serverUtcNow, ref int coins, ref int gold)
		{
			VipRank rank = GetVipRank(user, serverUtcNow);
			// The factors add a fraction on top. With IapCoinsAddK 0.1, 250 coins become 250 +
			// round(25) = 275.
			coins += (int) Math.Round(coins * rank.IapCoinsAddK);
			gold += (int) Math.Round(gold * rank.IapGoldAddK);
		}

		/// <summary>
		/// Changes user rank to the current one if the stored rank is expired
		/// </summary>
		/// <param name="user"></param>
		/// <param name="serverUtc"></param>
		/// <returns></returns>
		public bool ExpireVipRank(User user, DateTime serverUtc)
		{
			// Returns true when the effective rank differs from the stored rank number, for
			// example after expiry falls back to rank 0, and stores that rank.
			VipRank newRank = GetVipRank(user, serverUtc);
			if (newRank.Nr != user.LastSetVipRankNr)
			{
				SetVipRank(user, newRank, serverUtc);
				return true;
			}
			return false;
		}		
	}
}
