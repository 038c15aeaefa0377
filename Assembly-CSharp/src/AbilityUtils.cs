/*
 * Maps complex ability settings to an ability type, returning AbilityType.Basic for any input.
 */
using QuaneRel.Common;
using UnityClient.AbilitySystem.Abilities;
using QuaneRel.Heroes.Abilities;
using QuaneRel.Abilities;

public static class AbilityUtils {
    public static AbilityType GetAbilityTypeBySettings(ComplexAbilitySettings settings)
    {
        return AbilityType.Basic;
    }
}
