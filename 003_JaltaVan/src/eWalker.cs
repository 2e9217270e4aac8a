/*
 * How the crocodile moves along its spline: rolling, walking, or either picked at random.
 */
public enum eWalker
{
    Random,
    Roll,
    Walk,
}
