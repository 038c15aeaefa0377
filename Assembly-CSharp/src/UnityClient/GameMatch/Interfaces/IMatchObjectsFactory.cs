/*
 * Creates loot in a match at a position and rotation, choosing the object by lootable type and
 * index.
 */
using QuaneRel.InGame.Lootable;
using UnityClient.GameMatch.Loot;
using UnityEngine;

namespace UnityClient.GameMatch.Interfaces
{
    public interface IMatchObjectsFactory
    {
        LootBase CreateLoot(Vector3 position, Quaternion rotation, LootableObjectType type, int index);
    }
}
