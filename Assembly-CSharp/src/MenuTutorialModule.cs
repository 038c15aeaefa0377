/*
 * Binds the menu tutorial manager, its step handlers and the tutorial event types as singletons,
 * and passes each handler its on-screen texts as named constructor arguments. Most texts come from
 * GetTextByKey while Load runs. They are therefore read once from the localization table and keep
 * whatever language is active when the module loads. TipInteractableElement is transient, and
 * TutorialDataHandler resolves to its static instance.
 */
using Ninject;
using Tutorial.Menu;
using Ninject.Modules;
using Tutorial.EventSystem;
using Tutorial;

public class MenuTutorialModule: NinjectModule
{
        public override void Load ()
        {
            Bind<MenuTutorialManager>().ToSelf().InSingletonScope();

            Bind<UserNameHandler>().ToSelf().InSingletonScope();
            Bind<AbilityLibraryTutorialHandlerPhase2>().ToSelf().InSingletonScope();
            // Ninject matches WithConstructorArgument by parameter name, so each string here must
            // equal the handler's constructor parameter name exactly, or the argument is not
            // applied.
            Bind<InfoHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("description", GetTextByKey("GUIDE_TUTORIAL"));
            Bind<HeroPurchaseHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("descriptionBeforePurchasing", GetTextByKey("ADD_GOLD"))
                .WithConstructorArgument("descriptionAfterPurchasing", GetTextByKey("UPGRADE"));
            Bind<UpgradeHeroHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("descriptionBeforeUpgrade", GetTextByKey("UPGRADE_SPECIAL"))
                .WithConstructorArgument("descriptionBeforeQuickDelivery", GetTextByKey("QUICK_TRAINING"))
                .WithConstructorArgument("descriptionBeforeFit", "Make fit!!")
                .WithConstructorArgument("descriptionAfterFit", GetTextByKey("EXCELLENT"));
            Bind<LeagueInfoHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("descrition", GetTextByKey("ADD_TO_LEAGUE"));
            Bind<MatchSelectorHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("description", GetTextByKey("MAP_SELECT"))
                .WithConstructorArgument("finishTutorDescription", GetTextByKey("FINISH_TUTOR"));
            Bind<AbilityEquipHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("descriptionBeforeAbilityEquip", GetTextByKey("EQUIP_ABILITY"))
                .WithConstructorArgument("descriptionAfterAbilityEquip", GetTextByKey("GO_TO_BATTLE"));
            Bind<AfterMatchScoreHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("levelUpDescription", GetTextByKey("EQUIP_ABILITY"))
                .WithConstructorArgument("openArmoryDescription", GetTextByKey("OPEN_ARMORY"));
           Bind<AfterPuchaseNameHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("descriptionAfterNamePurchasing", GetTextByKey("OPEN_ABILITY_LIBRARY"));
           Bind<AfterSpecialsHandler>().ToSelf().InSingletonScope()
                .WithConstructorArgument("descriptionAfterNamePurchasing", GetTextByKey("OPEN_ABILITY_LIBRARY"));
            // No scope is given, so each request yields a new element.
            Bind<TipInteractableElement>().ToSelf();

            Bind<TutorialDataHandler>().ToMethod(m => TutorialDataHandler.Instance);
            Bind<TutorialEventHandler>().ToSelf().InSingletonScope();
            Bind<TutorialEventMediator> ().ToSelf().InSingletonScope ();
        }

    /// <summary>
    /// Looks up the key in the "localization" table and turns each two-character backslash-n
    /// sequence into a real line break. For example, "Line one\nLine two", stored with a literal
    /// backslash, becomes two lines.
    /// </summary>
    private string GetTextByKey(string key)
    {
        string str = Language.Get(key, "localization");
        return str.Replace("\\n", "\n");
    }
}
