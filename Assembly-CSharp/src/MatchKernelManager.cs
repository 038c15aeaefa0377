/*
 * Builds the dependency-injection kernel for a match. The set of modules depends on the game mode,
 * and every mode shares the same loot, hero, GUI, attack, callback and tutorial modules.
 * ConfigureKernelByGameMode rebuilds the global UnityInjector kernel and then caches it, so Kernel
 * returns the kernel for the most recently configured mode.
 */
using QuaneRel.Client;
using Match.TextCallbacks;

public class MatchKernelManager
{
    /// <summary>
    /// Stays null until ConfigureKernelByGameMode has run at least once.
    /// </summary>
    private Ninject.IKernel _matchKernel;
    private static MatchKernelManager _instance;

    private MatchKernelManager()
    {
    }

    public Ninject.IKernel Kernel
    {
        get
        {
            return _matchKernel;
        }
    }

    /// <summary>
    /// Each call replaces the whole UnityInjector kernel, so bindings from the previous match are
    /// not carried over.
    /// </summary>
    public void ConfigureKernelByGameMode(QuaneRel.InGame.GameMode gameMode)
    {
        switch (gameMode)
        {

            // Both clan clash sides and both PvP sides build the same deathmatch module set as the
            // default branch.
            case QuaneRel.InGame.GameMode.ClansClashBlue:
                UnityInjector.RecreateKernel(new DeathmatchModule(), new LootModule(), new MatchHeroModule(), new MatchGUIModule(), new HeroAttackModule(), new CallbackModule(), new MatchTutorialModule());
                break;
            case QuaneRel.InGame.GameMode.ClansClashRed:
                UnityInjector.RecreateKernel(new DeathmatchModule(), new LootModule(), new MatchHeroModule(), new MatchGUIModule(), new HeroAttackModule(), new CallbackModule(), new MatchTutorialModule());
                break;
            case QuaneRel.InGame.GameMode.PvPBlue:
                UnityInjector.RecreateKernel(new DeathmatchModule(), new LootModule(), new MatchHeroModule(), new MatchGUIModule(), new HeroAttackModule(), new CallbackModule(), new MatchTutorialModule());
                break;
            case QuaneRel.InGame.GameMode.PvPRed:
                UnityInjector.RecreateKernel(new DeathmatchModule(), new LootModule(), new MatchHeroModule(), new MatchGUIModule(), new HeroAttackModule(), new CallbackModule(), new MatchTutorialModule());
                break;
            // GuildTeamFlag is the only mode that swaps DeathmatchModule for OrdenCaptureFlagModule.
            // Every other mode, including unlisted ones, gets the deathmatch module set.
            case QuaneRel.InGame.GameMode.GuildTeamFlag:
                UnityInjector.RecreateKernel(new OrdenCaptureFlagModule(), new LootModule(), new MatchHeroModule(), new MatchGUIModule(), new HeroAttackModule(), new CallbackModule(), new MatchTutorialModule());
                break;
            case QuaneRel.InGame.GameMode.Deathmatch:
            case QuaneRel.InGame.GameMode.RaidBoss:
            default:
                UnityInjector.RecreateKernel(new DeathmatchModule(), new LootModule(), new MatchHeroModule(), new MatchGUIModule(), new HeroAttackModule(), new CallbackModule(), new MatchTutorialModule());
                break;
        }

        // This read must follow RecreateKernel. Read earlier, the cached reference would still
        // point at the previous kernel.
        _matchKernel = UnityInjector.Get();
    }

    /// <summary>
    /// Created on first access. The instance holds no kernel until a game mode has been configured.
    /// </summary>
    public static MatchKernelManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MatchKernelManager();
            }
            return _instance;
        }
    }



}
