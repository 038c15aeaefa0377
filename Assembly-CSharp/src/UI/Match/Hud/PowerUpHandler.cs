/*
 * Obsolete HUD handler for a power-up icon. Ninject injects the BuffIcon into a VariableContext so
 * the UI can bind to it, and Initialize resets the icon after injection. The two buff handlers log
 * the buff's name, and the deactivation handler also resets the icon.
 */
using EZData;
using Ninject;
using UnityClient;
using UnityClient.Heroes.Models;

using SimpleLogger;
using System;
using QuaneRel.Client;
using QuaneRel.Shared;
using UnityClient.Unsorted;
using QuaneRel.Db.Model.Entities.Static;

namespace UI.Match.Hud
{
    [Obsolete]
    public class PowerUpHandler : Context, IInitializable, IDestoyable
    {
        Hero _owner;
        /// <summary>
        /// Holds null until property injection sets PowerUpIcon.
        /// </summary>
        public readonly VariableContext<BuffIcon> PowerUpIconEzVariableContext = new VariableContext<BuffIcon>(null);

        [Inject]
        public BuffIcon PowerUpIcon
        {
            get { return PowerUpIconEzVariableContext.Value; }
            set { PowerUpIconEzVariableContext.Value = value; }
        }

        public void Initialize()
        {
            PowerUpIcon.Reset();
        }

        public void SetOwner(Hero owner)
        {
            this._owner = owner;
        }

        void powerUpHandler_OnPowerUpActivated(ActorBuff buff)
        {
            Logger.Log("powerup activated, " + buff.SharedSettings.Name);
        }

        void powerUpHandler_OnPowerUpDectivated(ActorBuff buff)
        {
            PowerUpIcon.Reset();
            Logger.Log("powerup deactivated, " + buff.SharedSettings.Name);
        }

        public void Destroy()
        {
        }
    }
}
