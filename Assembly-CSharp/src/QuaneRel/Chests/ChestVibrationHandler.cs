/*
 * Shakes one chest at a time at random. StartVibration ticks every 7 seconds, and each tick waits
 * a further random 0–3 seconds before picking a chest, so each shake falls 7 to 10 seconds into
 * its period. The pick favours higher chest type ids and avoids repeating the last shaken chest.
 * StopVibration disposes both timers.
 */
using QuaneRel.Common.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace QuaneRel.Chests
{
    public class ChestVibrationHandler
    {
        private const float MIN_VIBRATION_TIME = 7f;
        private const float MAX_VIBRATION_TIME = 10f;

        private const int CHEST_NOT_FOUND = -1;
        private const int POWER = 2;

        private readonly List<Chest> _chests = new List<Chest>();
        private Chest lastVibrated = null;
        /// <summary>
        /// Only the latest delay timer is kept. An earlier one has already fired, since its delay
        /// of at most 3 s is shorter than the 7 s tick.
        /// </summary>
        private IDisposable _disposable = Disposable.Empty;
        private IDisposable _disposableVibrate = Disposable.Empty;

        public ChestVibrationHandler()
        {
        }

        public void AddChest(Chest chest)
        {
            _chests.Add(chest);
        }

        public void RemoveChest(Chest chest)
        {
            _chests.Remove(chest);
        }

        public void RemoveChest(int chestId)
        {
            for (int i = 0; i < _chests.Count; i++)
            {
                if (_chests[i].UserChest.Id == chestId)
                {
                    _chests.Remove(_chests[i]);
                    return;
                }
            }
        }

        public void StartVibration()
        {
            _disposable = Observable.Interval(TimeSpan.FromSeconds(MIN_VIBRATION_TIME))
                         .Subscribe(_ => Vibrate());
        }

        private void Vibrate()
        {
            float delay = UnityEngine.Random.Range(0f, MAX_VIBRATION_TIME - MIN_VIBRATION_TIME);

            _disposableVibrate = Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ =>
            {
                Chest randomChest = SelectRandomChest();

                if (randomChest != null && randomChest.Vibrate())
                    lastVibrated = randomChest;
            });
        }

        private Chest SelectRandomChest()
        {
            Chest selectedChest = null;
            float selectedChestPoweredRarityValue = -1;

            for (int i = 0; i < _chests.Count; i++)
            {
                // Only chests with status Availible take part; the last shaken chest is skipped so the
                // same one does not shake twice in a row.
                if (_chests[i] == lastVibrated || _chests[i].Status != ChestLockStatusType.Availible)
                    continue;

                // Each eligible chest draws value × 2^(typeId − 1) and the highest draw wins; for
                // example, type 3 draws from 0 to 4 and type 1 from 0 to 1.
                float chestPoweredRarityValue = GetRandomPoweredByRarity(_chests[i].UserChest.ChestType.Id);

                if (chestPoweredRarityValue > selectedChestPoweredRarityValue)
                {
                    selectedChestPoweredRarityValue = chestPoweredRarityValue;
                    selectedChest = _chests[i];
                }
            }

            // The score stays -1 only when no chest is eligible, since draws are never negative.
            // In that case the last shaken chest, possibly null, is returned again.
            if (selectedChestPoweredRarityValue == CHEST_NOT_FOUND)
                return lastVibrated;

            return selectedChest;
        }

        private float GetRandomPoweredByRarity(float rarity)
        {
            return (UnityEngine.Random.value) * Mathf.Pow(POWER, rarity - 1);
        }

        public void StopVibration()
        {
            _disposableVibrate.Dispose();
            _disposable.Dispose();
        }
    }
}
