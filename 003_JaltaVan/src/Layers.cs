/*
 * The scene's physics layers that the game checks by number.
 */
public enum Layers
{
    Triggers = 14,
}
