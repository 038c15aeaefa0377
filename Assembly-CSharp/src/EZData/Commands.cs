/*
 * Parameterless void delegate type used as an EZData command.
 */
namespace EZData
{
    public delegate void Command();
}
