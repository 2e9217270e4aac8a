/*
 * The cutscene played when the runner crashes into an obstacle, by kind of obstacle.
 */
public enum eCollisionCutsceneType
{
    None,
    Car,
    Hurdle,
    Wall,
    Train,
}
