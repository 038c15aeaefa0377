/*
 * Central audio service: one persistent MonoBehaviour owns the active AudioListener and adds
 * AudioSource components to its own GameObject for UI, loop, ambient, battle and music sounds.
 * Each AudioSource is wrapped in a CustomAudioSource and registered under its instance ID. Each
 * registration asks GetRepositoryById for a clip repository loaded from Resources and
 * reference-counted, and RemoveSource undoes both steps, so sources should leave through
 * RemoveSource for the counts to stay right. Sound and music flags gate most play calls. Music
 * stops through a per-frame fade driven by a UniRx subscription that DisposeMusic cancels.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityClient;

public class AudioManager : MonoBehaviour
{
    private static AudioManager _instance;
    private AudioSource _ambSource, _musicSource, _battleSource;
    private CustomAudioSource<MapSound.MapAmbient> _ambCustomSource;
    private CustomAudioSource<MapSound.MapMusic> _musicCustomSource;
    /// <summary>
    /// Two UI channels, created together on the first PlayUISound and indexed by (int)priority;
    /// null until then, and reset to null by DestroyUsedSources.
    /// </summary>
    private List<CustomAudioSource<MenuSound.UI>> _uiCustomSources = null;
    private CustomAudioSource<BattleSound.Battle> _battleCustomSource;
    private AudioListener _listener;
    private AudioMixer _mixer;

    public static AudioManager Instance
    {
        // Lazy lookup lets callers reach the manager before its Awake has run; Awake still
        // initializes that instance.
        get { return _instance ?? (_instance = FindObjectOfType<AudioManager>()); }
    }

    /// <summary>
    /// Repository cache keyed by id (type name, or map or character name plus type name); each
    /// entry's UseCount counts the registered sources using it.
    /// </summary>
    private readonly Dictionary<string, Repository> _repositories = new Dictionary<string, Repository>();
    /// <summary>
    /// Every registered wrapper, keyed by its AudioSource's GetInstanceID, so registering the same
    /// AudioSource again returns the existing wrapper instead of counting the repository twice.
    /// </summary>
    private readonly Dictionary<int, ICustomSource> _usedSources = new Dictionary<int, ICustomSource>();
    /// <summary>
    /// One dedicated looping source per UI sound type, so different loops play and stop
    /// independently.
    /// </summary>
    private Dictionary<MenuSound.UI, CustomAudioSource<MenuSound.UI>> _loopSources = new Dictionary<MenuSound.UI, CustomAudioSource<MenuSound.UI>>();

    /// <summary>
    /// Invoked by InternalUpdate once the music fade-out has disposed the music source.
    /// </summary>
    public Action OnDisposeMusic;
    /// <summary>
    /// Both flags start false and only ApplySettings copies them from saved settings, so gated play
    /// calls do nothing before it runs unless forcePlay is set.
    /// </summary>
    public readonly ReactiveProperty<bool> IsPlaySounds = new ReactiveProperty<bool>();
    public bool IsPlayMusic { get; private set; }

    /// <summary>
    /// Holds the per-frame fade-out subscription; clearing it cancels a fade in progress.
    /// </summary>
    private readonly CompositeDisposable _updateDisposable = new CompositeDisposable();


    private void Awake()
    {
        // The _instance == this case covers the Instance getter having found this object before
        // Awake ran; any other existing instance makes this copy destroy itself, so one manager
        // survives scene loads.
        if (_instance == null || _instance == this)
        {
            UnityEngine.Debug.LogError("AUDMAN: Awake");
            SimpleLogger.Logger.Log("AUDMAN: Awake");
            Initialize();
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Initialize()
    {
        // Reuses an AudioListener already on this GameObject or adds one, then disables the other
        // listeners found in the scene.
        _listener = gameObject.GetComponent<AudioListener>();
        if (_listener == null)
        {
            _listener = gameObject.AddComponent<AudioListener>();
            _listener.enabled = true;
        }

        DisableExistListeners();
    }

    private void OnDestroy()
    {
        UnityEngine.Debug.LogError("Destory of au" + GetComponent<AudioSource>());
    }

    public void MuteAllSounds(bool mute)
    {
        SimpleLogger.Logger.Log("AUDMAN: MuteAllSounds: " + mute);
        if (mute)
        {
            // AudioListener.volume is Unity's global master volume, so this silences every source,
            // registered here or not, without stopping any of them.
            AudioListener.volume = 0;
        }
        else
        {
            AudioListener.volume = 1;
        }
    }

    public void PauseAllSounds(bool pause)
    {
        SimpleLogger.Logger.Log("AUDMAN: PauseAllSounds");
        AudioListener.pause = pause;
    }

    public void ApplySettings(bool init = false)
    {
        IsPlaySounds.Value = SettingsDataSerializer.Instance.SettingsData.SoundOn;
        IsPlayMusic = SettingsDataSerializer.Instance.SettingsData.MusicOn;
        SimpleLogger.Logger.Log("AUDMAN: ApplySettings: init " + init + ", music " +
                                IsPlayMusic + ", sound " + IsPlaySounds.Value);

        // Turning sound off only stops the sources; they stay registered and keep their repository
        // counts. The music source is skipped here and governed by IsPlayMusic below.
        if (!IsPlaySounds.Value)
        {
            foreach (var source in _usedSources.Values)
            {
                if (source != _musicCustomSource)
                {
                    source.StopPlay();
                }
            }
        }

        if (!IsPlayMusic && _musicCustomSource != null)
        {
            _musicCustomSource.StopPlay();
        }
    }

    /// <summary>
    /// Loop sounds and the battle source are stopped first, then the cached references are dropped
    /// so the next play call builds fresh sources.
    /// </summary>
    public void DestroyUsedSources()
    {
        StopAllLoopSounds();
        StopPlayBattleSound();
        if (_uiCustomSources != null)
        {
            _uiCustomSources.Clear();

            _uiCustomSources = null;
        }
        _battleCustomSource = null;
        _ambCustomSource = null;
        _musicCustomSource = null;
        // The values are copied because RemoveSource removes entries from _usedSources, and
        // changing a Dictionary while enumerating it throws.
        List<ICustomSource> usedSources = new List<ICustomSource>(_usedSources.Values);
        foreach (var def in usedSources)
        {
            RemoveSource(def);
        }
        SimpleLogger.Logger.Log("AUDMAN: Clear all used sources !!!");
        _usedSources.Clear();
    }

    public void DisableExistListeners()
    {
        SimpleLogger.Logger.Log("AUDMAN: DisableExistListeners");
        var listeners = FindObjectsOfType<AudioListener>();
        foreach (var list in listeners)
        {
            if (list != _listener)
            {
                list.enabled = false;
            }
        }
    }

    public void PlayLoopUISound(MenuSound.UI soundType)
    {

        SimpleLogger.Logger.Log("AUDMAN: PlayLoopUISound: " + soundType);
        if (!IsPlaySounds.Value)
            return;

        // First use of a sound type adds an AudioSource here and registers it under the UI type's
        // repository; later calls reuse that source, set looping on and play it again.
        if (!_loopSources.ContainsKey(soundType))
        {
            _loopSources.Add(soundType, Instance.RegisterMenuSource<MenuSound.UI>(gameObject.AddComponent<AudioSource>()));
        }

        var musicSource = _loopSources[soundType];
        musicSource.IsLoop = true;
        musicSource.PlaySound(soundType);
    }

    public void StopLoopSound(MenuSound.UI soundType)
    {
        SimpleLogger.Logger.Log("AUDMAN: StopLoopSound: " + soundType);

        if (!IsPlaySounds.Value)
            return;

        // The entry leaves _loopSources before RemoveSource stops and destroys the wrapper, so a
        // later PlayLoopUISound builds a new source; when sounds are off the call returns before
        // reaching this.
        if (_loopSources.ContainsKey(soundType))
        {
            var source = _loopSources[soundType];
            _loopSources.Remove(soundType);
            RemoveSource(source);
        }
    }

    public void StopAllLoopSounds()
    {
        SimpleLogger.Logger.Log("AUDMAN: StopAllLoopSounds");
        // RemoveSource does not touch _loopSources, so the dictionary is cleared once afterwards.
        List<CustomAudioSource<MenuSound.UI>> customLoopedSources = new List<CustomAudioSource<MenuSound.UI>>(_loopSources.Values);
        foreach (var source in customLoopedSources)
        {
            RemoveSource(source);
        }

        _loopSources.Clear();
    }

    #region PlayUISounds
    /// <summary>
    /// Plays at most two entries: the first now and the next after the priority channel's ClipLengt
    /// seconds, read right after the first starts. The timer fires once, so with [A, B, C] only A
    /// and B play and C stays in the caller's list. Returns early unless PlayUISound has already
    /// created the channels.
    /// </summary>
    public void PlayUISoundsList(List<MenuSound.UI> soundTypes, SoundPriority priority = SoundPriority.High)
    {
        SimpleLogger.Logger.Log("AUDMAN: PlayUISoundList");
        if (soundTypes == null || soundTypes.Count == 0 || _uiCustomSources == null || _uiCustomSources[(int)priority] == null)
            return;

        PlaySoundFromList(soundTypes, priority);

        Observable.Timer(TimeSpan.FromSeconds(_uiCustomSources[(int)priority].ClipLengt)).
            Subscribe(t => { PlaySoundFromList(soundTypes, priority); });
    }

    private void PlaySoundFromList(List<MenuSound.UI> soundTypes, SoundPriority priority = SoundPriority.High)
    {
        SimpleLogger.Logger.Log("AUDMAN: PlaySoundFromList");
        if (soundTypes == null || soundTypes.Count == 0)
            return;

        PlayUISound(soundTypes[0], priority);
        // Remove deletes the first equal element, which is the entry just played.
        soundTypes.Remove(soundTypes[0]);
    }

    public void PlayUISound(MenuSound.UI soundType, SoundPriority priority = SoundPriority.High, bool playOneShot = false, bool forcePlay = false)
    {
        SimpleLogger.Logger.Log("AUDMAN: PlayUISound: " + soundType);
        Debug.Log("AUDMAN: PlayUISound: " + soundType);
        // forcePlay bypasses the sound setting and is also passed on to PlaySound.
        if (!forcePlay && !IsPlaySounds.Value)
            return;

        // Both channels are created and registered together, each adding one to the UI
        // repository's UseCount; (int)priority must therefore be 0 or 1.
        if (_uiCustomSources == null)
        {
            _uiCustomSources = new List<CustomAudioSource<MenuSound.UI>>();
            _uiCustomSources.Add(Instance.RegisterMenuSource<MenuSound.UI>(gameObject.AddComponent<AudioSource>()));
            _uiCustomSources.Add(Instance.RegisterMenuSource<MenuSound.UI>(gameObject.AddComponent<AudioSource>()));
        }

        _uiCustomSources[((int)priority)].PlaySound(soundType, playOneShoot: playOneShot, forcePlay: forcePlay);
        // Only channel 1's volume changes: it drops to 0.75 when a High call finds channel 1
        // playing or a Low call finds channel 0 playing, and returns to 1 otherwise.
        if ((_uiCustomSources[1].IsPlaying && priority == SoundPriority.High) || (_uiCustomSources[0].IsPlaying && priority == SoundPriority.Low))
        {
            _uiCustomSources[1].SourceVolume = 0.75f;
        }
        else
        {
            _uiCustomSources[1].SourceVolume = 1;
        }

    }
    #endregion
    #region Map Sound

    public void PlayAmbSound(MapName mapType)
    {
        SimpleLogger.Logger.Log("AUDMAN: PlayAmbSound: " + mapType);

        if (!IsPlaySounds.Value)
            return;

        // The ambient source is built once, looping at volume 0.65; its repository comes from the
        // map passed on that first call, so later calls with another map keep the first map's
        // clips until StopPlayAmbSound drops the source.
        if (_ambCustomSource == null)
        {
            _ambSource = gameObject.AddComponent<AudioSource>();
            _ambSource.loop = true;
            _ambCustomSource = Instance.RegisterMapSource<MapSound.MapAmbient>(_ambSource, mapType);
            _ambCustomSource.SourceVolume = 0.65f;
        }

        _ambCustomSource.PlaySound(MapSound.MapAmbient.Ambient);
    }

    public void PlayBattleSound(BattleSound.Battle soundType, bool playOneShot = false)
    {
        SimpleLogger.Logger.Log("AUDMAN: PlayBattleSound: " + soundType);
        if (!IsPlaySounds.Value)
            return;

        // Built once as a non-looping source with spread 0; RegisterMenuSource ties it to the
        // Battle type's repository and turns playOnAwake off.
        if (_battleCustomSource == null)
        {
            _battleSource = gameObject.AddComponent<AudioSource>();
            _battleSource.spread = 0;
            _battleSource.loop = false;
            _battleCustomSource = Instance.RegisterMenuSource<BattleSound.Battle>(_battleSource);
        }

        _battleCustomSource.PlaySound(soundType, playOneShoot: playOneShot);
    }

    /// <summary>
    /// Only stops playback; the battle source stays registered and the next PlayBattleSound reuses
    /// it.
    /// </summary>
    public void StopPlayBattleSound()
    {
        if (_battleCustomSource != null)
            _battleCustomSource.StopPlay();
        Debug.LogError("AUDMAN: StopBattleSound");
    }


    public void StopPlayAmbSound()
    {
        SimpleLogger.Logger.Log("AUDMAN: StopPlayAmbSound");
        if (!IsPlaySounds.Value || _ambCustomSource == null)
            return;

        // Dropping the reference after RemoveSource makes the next PlayAmbSound build a new
        // source, which may load another map's repository.
        _ambCustomSource.StopPlay();
        RemoveSource(_ambCustomSource);
        _ambCustomSource = null;
    }

    public void PlayBackGroundMusic(MapName mapType)
    {
        SimpleLogger.Logger.Log("AUDMAN: PlayBackGroundMusic: " + mapType + ", musicON " + IsPlayMusic + ",  _musicCustomSource " + (_musicCustomSource != null));
        if (!IsPlayMusic)
            return;

        // Clearing cancels a fade-out begun by StopPlayBackGroundMusic, and the volume is set back
        // to 0.35 below; music already playing keeps running instead of restarting.
        _updateDisposable.Clear();
        if (_musicSource == null || _musicCustomSource == null)
        {
            _musicSource = gameObject.AddComponent<AudioSource>();
            _musicCustomSource = Instance.RegisterMapSource<MapSound.MapMusic>(_musicSource, mapType);
            _musicCustomSource.IsLoop = true;
        }
        _musicSource.volume = 0.35f;
        if (!_musicCustomSource.IsPlaying)
        {
            _musicCustomSource.PlaySound(MapSound.MapMusic.Music);
        }

    }

    public void StopPlayBackGroundMusic()
    {
        SimpleLogger.Logger.Log("AUDMAN: StopPlayBackGroundMusic");
        Debug.LogError("AUDMAN: StopPlayBackGroundMusic");
        // Loop sounds stop even when music is off or missing; the fade only starts when a music
        // source exists.
        StopAllLoopSounds();
        if (!IsPlayMusic || _musicCustomSource == null)
            return;

        // InternalUpdate runs once right away and then every frame, until DisposeMusic clears
        // _updateDisposable.
        Observable.EveryUpdate().Subscribe(_ => InternalUpdate()).AddTo(_updateDisposable);
        InternalUpdate();
    }

    private void InternalUpdate()
    {
        // Each frame lowers SourceVolume by deltaTime, so a volume of 1 lasts about one second: at
        // 60 fps that is 60 steps of about 0.0167. Once it is no longer above zero, or the source
        // is gone, the music is disposed and OnDisposeMusic fires.
        if (_musicCustomSource != null && _musicCustomSource.SourceVolume > 0)
        {
            _musicCustomSource.SourceVolume -= Time.deltaTime;
        }
        else
        {
            DisposeMusic();
            if (OnDisposeMusic != null)
                OnDisposeMusic();
        }
    }

    private void DisposeMusic()
    {
        SimpleLogger.Logger.Log("AUDMAN: DisposeMusic: has music " + (_musicCustomSource != null));

        // Clearing first stops the per-frame fade even when no music source is left.
        _updateDisposable.Clear();
        if (_musicCustomSource == null)
            return;

        _musicCustomSource.StopPlay();
        RemoveSource(_musicCustomSource);
        _musicCustomSource = null;
    }
    #endregion

    #region repositories
    /// <summary>
    /// A cached repository gains one use per call, and a newly loaded one starts at one use. A
    /// failed load returns null and caches nothing, so the next call tries Resources again. T does
    /// not affect the lookup.
    /// </summary>
    public Repository GetRepositoryById<T>(string repositoryId)
    {
        SimpleLogger.Logger.Log("AUDMAN: GetRepByID: " + repositoryId + " Use Count: " + (!_repositories.ContainsKey(repositoryId) ? 0 : _repositories[repositoryId].UseCount));

        if (_repositories.ContainsKey(repositoryId))
        {
            _repositories[repositoryId].UseCount += 1;
            return _repositories[repositoryId];
        }

        var repository = LoadRepository<T>(repositoryId);
        if (repository == null)
            return null;

        _repositories.Add(repositoryId, repository);
        return repository;
    }

    private Repository LoadRepository<T>(string repositoryId)
    {
        SimpleLogger.Logger.Log("AUDMAN: LoadRep: " + repositoryId);

        // Loads the AudioRepository asset at Resources/AudioRepositories/<id>; for example id UI
        // gives AudioRepositories/UI.
        var audioRepository = Resources.Load<AudioRepository>("AudioRepositories/" + repositoryId);
        if (audioRepository == null)
            return null;
        var repository = audioRepository.GetRepository();
        repository.UseCount += 1;
        SimpleLogger.Logger.Log("repository.UseCount: " + repository.UseCount);
        return repository;
    }
    #endregion

    #region Source handling

    /// <summary>
    /// Menu and battle sources use the bare type name as repository id, turn playOnAwake off and
    /// persist across scene loads. An already registered source returns its existing wrapper, and
    /// the as cast yields null if it was registered with a different T.
    /// </summary>
    public CustomAudioSource<T> RegisterMenuSource<T>(AudioSource source)
    {
        if (source == null)
        {
            SimpleLogger.Logger.Log("AUDMAN: RegisterMenuSource: NULL");
            return null;
        }
        SimpleLogger.Logger.Log("AUDMAN: RegisterMenuSource: " + source.name);

        var id = source.GetInstanceID();
        if (!_usedSources.ContainsKey(id))
        {
            var repository = Instance.GetRepositoryById<T>(typeof(T).Name);
            source.playOnAwake = false;
            DontDestroyOnLoad(source);

            var customSource = new CustomAudioSource<T>(source, repository, id, typeof(T).Name);
            _usedSources.Add(id, customSource);

            return customSource;
        }

        return _usedSources[id] as CustomAudioSource<T>;
    }

    /// <summary>
    /// Map sources use the map name followed by the type name as repository id, such as the MapName
    /// value then MapMusic; the AudioSource's own settings are left as they are.
    /// </summary>
    public CustomAudioSource<T> RegisterMapSource<T>(AudioSource source, MapName mapType)
    {
        if (source == null)
        {
            SimpleLogger.Logger.Log("AUDMAN: RegisterMapSource: NULL");
            return null;
        }
        SimpleLogger.Logger.Log("AUDMAN: RegisterMapSource: " + source.name);

        var id = source.GetInstanceID();
        if (!_usedSources.ContainsKey(id))
        {
            var repository = Instance.GetRepositoryById<T>(mapType + typeof(T).Name);
            var customSource = new CustomAudioSource<T>(source, repository, id, mapType + typeof(T).Name);
            _usedSources.Add(id, customSource);
            return customSource;
        }

        return _usedSources[id] as CustomAudioSource<T>;
    }

    /// <summary>
    /// Character sources become fully 3D with linear rolloff between 0.1 and 8 units, and use the
    /// character type name plus the sound type name as repository id.
    /// </summary>
    public CustomAudioSource<T> RegisterCharacterSource<T>(AudioSource source, CharacterType characterType)
    {
        if (source == null)
        {
            SimpleLogger.Logger.Log("AUDMAN: RegisterCharacterSource: NULL");
            return null;
        }

        SimpleLogger.Logger.Log("AUDMAN: RegisterCharacterSource: " + source.name);

        var id = source.GetInstanceID();
        if (!_usedSources.ContainsKey(id))
        {
            var repository = Instance.GetRepositoryById<T>(characterType.ToString() + typeof(T).Name);
            source.spatialBlend = 1;
            source.minDistance = 0.1f;
            source.maxDistance = 8;
            source.rolloffMode = AudioRolloffMode.Linear;
            var customSource = new CustomAudioSource<T>(source, repository, id, characterType.ToString() + typeof(T).Name);
            _usedSources.Add(id, customSource);
            return customSource;
        }

        return _usedSources[id] as CustomAudioSource<T>;
    }

    /// <summary>
    /// Same lookup as the menu path, but playOnAwake and scene persistence are left unchanged.
    /// </summary>
    public CustomAudioSource<T> RegisterArmorySource<T>(AudioSource source)
    {
        if (source == null)
        {
            SimpleLogger.Logger.Log("AUDMAN: RegisterArmourSource: NULL");
            return null;
        }
        SimpleLogger.Logger.Log("AUDMAN: RegisterArmourSource: " + source.name);

        var id = source.GetInstanceID();

        if (!_usedSources.ContainsKey(id))
        {
            var repository = Instance.GetRepositoryById<T>(typeof(T).Name);
            var customSource = new CustomAudioSource<T>(source, repository, id, typeof(T).Name);
            _usedSources.Add(id, customSource);
            return customSource;
        }

        return _usedSources[id] as CustomAudioSource<T>;
    }

    /// <summary>
    /// Reverses a registration: stops the source, drops it from _usedSources and takes one use off
    /// its repository, evicting the cache entry at zero or below so the next request reloads it;
    /// the wrapper's Destroy comes last. For example, two UI channels give the UI repository a
    /// count of 2, and removing both evicts it.
    /// </summary>
    public void RemoveSource(ICustomSource source)
    {
        if (source == null)
        {
            SimpleLogger.Logger.Log("AUDMAN: RemoveSource: NULL");
            return;
        }

        SimpleLogger.Logger.Log("AUDMAN: RemoveSource: id " + source.InstanceId + ", repID " + source.RepositoryId + ", source-in-rep " + _repositories.ContainsKey(source.RepositoryId));
        source.StopPlay();

        _usedSources.Remove(source.InstanceId);

        if (_repositories.ContainsKey(source.RepositoryId))
        {
            _repositories[source.RepositoryId].UseCount -= 1;
            SimpleLogger.Logger.Log("AUDMAN: Do remove src " + source.RepositoryId + ", left count " + _repositories[source.RepositoryId].UseCount);
            if (_repositories[source.RepositoryId].UseCount <= 0)
            {
                _repositories.Remove(source.RepositoryId);
            }
        }

        source.Destroy();
    }

    #endregion
}
