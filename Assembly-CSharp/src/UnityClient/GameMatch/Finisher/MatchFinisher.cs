/*
 * Switches scenes at the end of a match. FinishMatch starts an async load of TargetLevel with
 * activation held back. Update lets the scene activate only once the load is ready and the client
 * is Authenticated. The object survives scene loads, so its Update keeps running while the new
 * scene arrives.
 */
using System;
using System.Collections;
using QuaneRel.Client;
using QuaneRel.Db.Model;
using UnityClient.GameMatch.ShootSystem;
using logger = SimpleLogger.Logger;
using UnityClient.PoolManager;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityClient.GameMatch;
using QuaneRel.Shared;
using UnityClient.GameMatch.Finisher;
using Uniject;
using UnityEngine;
using UnityEngine.SceneManagement;
using Ninject;
using Uniject.Impl;

namespace UnityClient.GameMatch.Finisher
{
    public class MatchFinisher : TestableComponent, IMatchFinisher, IDisposable
    {
        private readonly UnityGameObject _obj;
        
        public string TargetLevel { set; get; }
        
        private QuaneRelClient _client;

        private bool _enabled = false; 

        
        public MatchFinisher(UnityGameObject obj) : base(obj)
        {
            obj.name = "Match finisher"; 
            // Keeps this object alive across the scene load it starts, so Update can still release
            // activation.
            obj.DontDestroyOnLoad = true;
            _obj = obj;
        }
        
        [Inject]
        public void Configure(INetworkManager networkManager)
        {
            _client = networkManager.Client;
            logger.Log("MatchFinisher configured");
        }

        AsyncOperation async;


        public override void Update()
        {
            // With allowSceneActivation false, Unity stops progress at 0.9, so this means loading
            // is done. _enabled is checked first, which keeps _client and async from being read
            // before FinishMatch.
            if (_enabled && _client.State == ClientState.Authenticated && async.progress >= 0.9f)
            {
                _enabled = false;
                async.allowSceneActivation = true;
            }

        }

        private IEnumerator LoadLevel(string level)
        {
            logger.Log("MatchFinisher loadLevel " + level + " started");
            async = SceneManager.LoadSceneAsync(level);
            async.allowSceneActivation = false;
            while(!async.isDone)
            {   
                yield return async;    
            }       
        }
        
        public void LeaveMatch() {
            _client.GameService.LeaveGame(true);
        }

        public void FinishMatch() 
        {
            logger.Log("MatchFinisher FinishMatch, load new level " + TargetLevel);
            // Unity runs the coroutine up to its first yield inside StartCoroutine, so async is
            // assigned before _enabled becomes true.
            _obj.StartCoroutine(LoadLevel(this.TargetLevel));
            _enabled = true;            
        }


        public void Dispose() 
        {
            logger.Log("MatchFinisher Dispose");
            Obj.Destroy();
        }
    }
}
