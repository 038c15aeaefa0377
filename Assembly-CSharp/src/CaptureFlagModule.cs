/*
 * Adds no bindings of its own and loads exactly what DeathmatchModule binds.
 */
using UnityEngine;

public class CaptureFlagModule : DeathmatchModule
{
    public override void Load()
    {
        base.Load();
    }
}
