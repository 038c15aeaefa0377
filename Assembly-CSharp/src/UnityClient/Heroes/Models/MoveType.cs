/*
 * How a hero moves: running, stepping or idle.
 */
namespace UnityClient.Heroes.Models
{
    public enum MoveType
    {
        Run,
        Step,
        Idle
    }
}
