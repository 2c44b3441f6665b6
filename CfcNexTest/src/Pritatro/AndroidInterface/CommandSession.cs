/*
 * Empty session type; TELL.GetLastRetiredCommandSession only ever returns null for it.
 */
namespace Pritatro.AndroidInterface
{
    public class CommandSession
    {
    }
}
