/*
 * Ranks a set of servers by measured round-trip time and keeps those close to the fastest one. The
 * constructor makes one PingCheck per distinct address, and repeated Update calls drive all of
 * them. Once every check has finished, Dispose builds the sorted results, and a non-null
 * ResultsTop marks the whole check as done. RunBackgroundCheck does this polling on a thread-pool
 * thread and hands back the finished instance through an operation result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using QuaneRel.Shared;

namespace QuaneRel.Client.Ping {
	public class NearestServerCheck : IDisposable {
		public ReadOnlyCollection<KeyValuePair<int, string>> ResultsTop {
			get;
			private set;
		}
		/// <summary>
		/// A subset of ResultsTop: the fastest entries whose round-trip time stays within a margin
		/// of the best one.
		/// </summary>
		public ReadOnlyCollection<KeyValuePair<int, string>> FilteredResultsTop { get; private set; }
		
		private readonly PingCheck[] _pings;
		
		public bool IsFinished {
			get {
				return ResultsTop != null;
			}
		}
		
		/// <summary>
		/// With one address or none there is nothing to compare, so results are filled in at once
		/// with a placeholder key of 1 and IsFinished is already true. Duplicate addresses are
		/// dropped case-insensitively, so each server is pinged only once.
		/// </summary>
		public NearestServerCheck(string[] serverAddresses, IPhotonPeerFactory peerFactory, int requiredTime = PingCheck.DefaultRequiredTime, int timeout = PingCheck.DefaultTimeout) {
			if (serverAddresses == null) {
				throw new ArgumentNullException("serverAddresses");
			}
			
			if (serverAddresses.Length <= 1) {
				_pings = new PingCheck[0];
				FilteredResultsTop = ResultsTop = new ReadOnlyCollection<KeyValuePair<int, string>>(serverAddresses.Select(x => new KeyValuePair<int, string>(1,x)).ToArray());
			} else {
				_pings = serverAddresses
					.Distinct(StringComparer.InvariantCultureIgnoreCase)
					.Select(a => new PingCheck(a, peerFactory, requiredTime, timeout))
					.ToArray();
			}
			Console.WriteLine("NearestServerCheck created, addresses: " + String.Join(", ", serverAddresses));
		}
		
		/// <summary>
		/// Polls every ping once per call and finishes the check when none is still running; after
		/// that it does nothing.
		/// </summary>
		public void Update() {
			if (ResultsTop != null) {
				return;
			}
			
			bool isFinished = true;
			foreach (var ping in _pings) {
				ping.Update();
				if (!ping.IsFinished) {
					isFinished = false;
				}
			}
			
			if (isFinished) {
				Dispose();
			}
		}
		
		/// <summary>
		/// Also works as an early stop, because disposing an unfinished ping marks it finished with
		/// no round-trip time, and the filter drops it. Only successful pings get into the results,
		/// sorted from fastest to slowest.
		/// </summary>
		public void Dispose() {
			try {
				if (ResultsTop != null) {
					return;
				}
				
				foreach (var ping in _pings) {
					ping.Dispose();
				}
				
				var sorted = _pings
					.Where(p => p.IsFinished && p.RoundTripTime.HasValue)
					.Select(p => new KeyValuePair<int, string>(p.RoundTripTime.Value, p.ServerAddress))
					.ToList();
				var comparer = Comparer<int>.Default;
				sorted.Sort((x, y) => comparer.Compare(x.Key, y.Key));
				ResultsTop = Array.AsReadOnly(sorted.ToArray());
				
				if (sorted.Count > 1) {
					var min = sorted[0].Key;
					// The margin grows a little faster than min but levels off. For example, min =
					// 100 gives 100 + (0.15 / 101^0.17) × 100 + 20, which is about 127.
					var barrier = min + 0.15f / (float)Math.Pow(min + 1, 0.17f) * min + (min >= 20 ? 20f : 14f);
					if (barrier < min) {
						barrier = min;
					}
					FilteredResultsTop = Array.AsReadOnly(sorted.TakeWhile(topEl => topEl.Key <= barrier).ToArray());
					
					Console.WriteLine("Nearest servers filtering with best ping {0} and barrier {1}, found {2} of total {3}", min, barrier, FilteredResultsTop.Select(x => x.Key + "=" + x.Value).DebugFormat(2000, true), ResultsTop.Count);
				} else {
					FilteredResultsTop = ResultsTop;
					Console.WriteLine("Nearest server check has nothing to filter");
				}
			} catch (Exception e) {
				Console.WriteLine("ERROR! " + e);
			}
		}
		
		/// <summary>
		/// Returns at once, and the result is set from the worker thread when the check ends.
		/// </summary>
		public static IOperationResult<NearestServerCheck> RunBackgroundCheck(string[] serverAddresses, IPhotonPeerFactory peerFactory) {
			var result = new OperationResult<NearestServerCheck>();
			var check = new NearestServerCheck(serverAddresses, peerFactory);
			ThreadPool.QueueUserWorkItem((Null) => {
				RunClosestServerCheck(check, () => {
					result.Result = check;
				});
			});
			return result;
		}
		
		private static void RunClosestServerCheck(NearestServerCheck check, Action callback) {
			try {
				while (true) {
					// The lock is taken for each poll only, and the sleep happens outside it.
					lock (check) {
						if (check.IsFinished) {
							return;
						}
						check.Update();
						if (check.IsFinished) {
							return;
						}
					}
					Thread.Sleep(30);
				}
			} finally {
				Console.WriteLine("Nearest server check finished, invoking callback");
				callback();
			}
		}
	}
}
