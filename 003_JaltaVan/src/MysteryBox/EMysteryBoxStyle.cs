/*
 * How a mystery box looks: the usual box, or the one won from the boss.
 */
namespace MysteryBox
{
    public enum EMysteryBoxStyle
    {
        Default,
        Boss,
    }
}
