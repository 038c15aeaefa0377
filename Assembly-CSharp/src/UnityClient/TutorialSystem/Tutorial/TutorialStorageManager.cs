/*
 * Reads and writes tutorial data. The progress state is a file under
 * Application.persistentDataPath, while step data and trigger data are JSON TextAssets loaded
 * through Resources.Load. Each loader returns null when its file or asset is missing, and callers
 * treat that null as no data.
 */
using System.IO;
using UnityEngine;
using Common;
using Common.Serializer;

namespace UnityClient.TutorialSystem.Tutorial
{
    public static class TutorialStorageManager
    {
        /// <summary>
        /// Being false, this selects the json extension and the Json serializer in
        /// LoadTutorialState.
        /// </summary>
        private static bool _useBinaryFile = false;

        private const string _STATIC_DATA_FOLDER = "Tutorial/TutorialData";
        private const string _PERSISTANT_DATA_FOLDER = "TutorialData";
        private const string _TUTORIAL_STATE_FILE_NAME = "TutorialState";
        private const string _DEFAULT_FILE_EXTENSION = "json";
        private const string _BINARY_FILE_EXTENSION = "jmd";
        private const string _CONDITIONS_CHECK_FOLDER = "/ConditionCheck";

        public static void SaveTutorialState (TutorialState state)
        {
            // The result is persistentDataPath/TutorialData/TutorialState.json, which is
            // overwritten on each save.
            string path = GetTutorialStatePath();
            SerializationExtensions.ToJsonFile(state, path, false);
        }

        private static string GetTutorialStatePath ()
        {
            string result = string.Format("{0}/{1}/{2}.{3}",
                Application.persistentDataPath, _PERSISTANT_DATA_FOLDER, _TUTORIAL_STATE_FILE_NAME, GetFileExtensions());
            return result;
        }

        private static string GetFileExtensions ()
        {
            return _useBinaryFile == true ? _BINARY_FILE_EXTENSION : _DEFAULT_FILE_EXTENSION;
        }

        public static bool IsTutorialStateExist ()
        {
            string path = GetTutorialStatePath();
            return File.Exists(path);
        }

        /// <summary>
        /// Returns null when no state file exists. Callers in TutorialManager check
        /// IsTutorialStateExist first.
        /// </summary>
        public static TutorialState LoadTutorialState ()
        {
            TutorialState result = null;
            if (IsTutorialStateExist())
            {
                string path = GetTutorialStatePath();
               
                result = _useBinaryFile == false
                    ? SerializationExtensions.DeSerializeFromFile(Serialization.Json, path, typeof(TutorialState), false) as TutorialState
                    : SerializationExtensions.DeSerializeFromFile(Serialization.Bson, path, typeof(TutorialState), false) as TutorialState;
            }

            return result;
        }

        /// <summary>
        /// Resources.Load takes a path relative to a Resources folder with no extension. A missing
        /// asset, or one that is not a TextAsset, returns null.
        /// </summary>
        public static TutorialStaticData LoadTutorialStaticData (string nameOfTutorial)
        {
            TutorialStaticData result = null;
            string path = GetTutorialStaticDataPath(nameOfTutorial);
            TextAsset textAsset = Resources.Load(path) as TextAsset;
            if (textAsset == null) { return null; }
            result = Serialization.Json.DeSerialize(textAsset.text, typeof(TutorialStaticData)) as TutorialStaticData;
            return result;
        }

        public static TutorialTriggerStaticData LoadTutorialTriggerStaticData(string nameOfTutorial)
        {
            TutorialTriggerStaticData result = null;
            string path = GetTutorialTriggerStaticDataPath(nameOfTutorial);
            TextAsset textAsset = Resources.Load(path) as TextAsset;
            if (textAsset == null) { return null; }
            result = Serialization.Json.DeSerialize(textAsset.text, typeof(TutorialTriggerStaticData)) as TutorialTriggerStaticData;
            return result;
        }

        /// <summary>
        /// The folder constant starts with a slash, so "Ftue" gives
        /// Tutorial/TutorialData/ConditionCheck/Ftue.
        /// </summary>
        private static string GetTutorialTriggerStaticDataPath(string name)
        {
            string result = _STATIC_DATA_FOLDER + _CONDITIONS_CHECK_FOLDER + "/" + name;
            return result;
        }

        private static bool IsTutorialStaticDataExist (string name)
        {
            string path = GetTutorialStaticDataPath(name);
            Debug.LogFormat("[TutorialStorageManager] IsTutorialStaticDataExist: error, can not load static data: {0}", path);
            return File.Exists(path);
        }

        /// <summary>
        /// For example, "Ftue" gives Tutorial/TutorialData/Ftue.
        /// </summary>
        private static string GetTutorialStaticDataPath(string name)
        {
            string result = string.Format("{0}/{1}", _STATIC_DATA_FOLDER, name);
            return result;
        }

        private static string GetTutorialStaticDataPathResources(string name)
        {
            string result = string.Format("{0}/{1}.{2}", _STATIC_DATA_FOLDER, name);
            return result;
        }
    }
}
