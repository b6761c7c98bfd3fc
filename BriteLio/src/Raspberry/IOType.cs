/*
 * Pin direction with two members: In is 0 and Out is 1.
 */
namespace BriteLio.Raspberry
{
    public enum IOType
    {
        In,
        Out
    }
}
