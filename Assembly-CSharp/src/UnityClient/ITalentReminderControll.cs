/*
 * Builds the hero talent list and refreshes talent reminder data for the current user, for the
 * other users, and when a hero is selected.
 */
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityEngine;

namespace UnityClient
{
    public interface ITalentReminderControll
    {    
        void PrepareHeroTalentInfoList();

        void UpdateDataForCurrentUser();

        void UpdateDataForAllUserWithoutCurrent();

        void OnHeroSelected();
    }
}
