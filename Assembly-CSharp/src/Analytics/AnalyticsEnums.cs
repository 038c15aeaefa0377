using System;
using Common.Serializer;

#pragma warning disable 1591
namespace Analytics
{
    public enum LogLevel
    {
        None,
        CriticalOnly,
        Debug,
        All
    }

    /// <summary>
    /// The event kind decides what data must go with each log call.
    /// </summary>
    public enum AnalyticsEventType
    {
        REGULAR,//basic event with parameters

        /// <summary>
        /// Multiply event kind.
        /// </summary>
        MULTIPLY,

        WITHOUT_VAR,//regular event but without parameters

        //in this event you have to send currency amount(count of coins) with every call
        //these event will be aggregated and will be send to backend
        CURRENCY
    }

    public enum UserGender
    {
        None,
        Male,
        Female
    }

    /// <summary>
    /// Result of one attempt to record an event. Only Recorded means it was stored.
    /// </summary>
    public enum EventRecordStatus
    {
        Failed,
        Recorded,

        UniqueCountExceeded,
        ParamsCountExceeded,

        LogCountExceeded,
        LoggingDelayed
    }

    /// <summary>
    /// The steps are ordered in tens from 10 to 100 and are not separate bits, so combining them
    /// with | gives meaningless values.
    /// </summary>
    [Flags]
    public enum TAStep
    {
		//customer has new install
		FIRST_LAUNCH = 10,

		//customer tapped "Battle"
		START_BATTLE_1 = 20,

		//The first game match is completed (including a server response)
		END_BATTLE_1 = 30,

		//player set username
		SET_USERNAME = 40,

		//"Heroes" screen is shown for the first time
		OPENS_HEROES_SCREEN = 50,

		//customer selected a new hero and confirmed the selection
		CONFIRMS_HERO_CHOICE = 60,

		//TAP BATTLE (при попытке начать матч)
		TAP_BATTLE = 70,

		//TAP BATTLE (после первого матча)
		START_BATTLE_2 = 80,

		//2nd match end
		END_BATTLE_2 = 90,

		//2nd match result screen has appeared
		Complete = 100
    }
}
#pragma warning restore 1591
