/*
 * Marks the game's Facebook manager, the one component that logs the player in and out of
 * Facebook and submits their scores.
 */
public interface IGameFacebookManager
{
}
