// The tutorials' data the game loads from its Resources (TutorialStorageManager): for each tutorial its steps at
// "Tutorial/TutorialData/<name>" and its trigger at "Tutorial/TutorialData/ConditionCheck/<name>", JSON text; a condition
// or waiter names its class in "$type".
using System.Collections.Generic;

namespace Example
{
    public static class TutorialData
    {
        public static readonly Dictionary<string, string> Resources = new Dictionary<string, string>
        {
            // the chests: shown once no chest is being unlocked
            ["Tutorial/TutorialData/ConditionCheck/FirstChest"] = @"{
  ""ID"": ""FirstChest"", ""Name"": ""FirstChest"", ""IsNeedToRemoveAfterTriggering"": true,
  ""TriggerConditions"": [ { ""$type"": ""CheckForChestUnlokingCondition, Assembly-CSharp"", ""Name"": ""NoChestUnlocking"", ""NeedToCheckOnInit"": true } ]
}",
            ["Tutorial/TutorialData/FirstChest"] = @"{
  ""ID"": ""FirstChest"", ""Name"": ""FirstChest"", ""StepAmount"": 2,
  ""TutorialSteps"": [
    { ""Name"": ""Chests"", ""Assistant"": ""HorizontalSmall"", ""AssistantText"": ""TUTORIAL_FIRST_CHEST_1"", ""Backlight"": ""None"", ""FreeTapButtonVisible"": true },
    { ""Name"": ""Unlock"", ""Assistant"": ""HorizontalSmall"", ""AssistantText"": ""TUTORIAL_FIRST_CHEST_2"", ""Backlight"": ""None"", ""FreeTapButtonVisible"": true }
  ]
}",
        };
    }
}
