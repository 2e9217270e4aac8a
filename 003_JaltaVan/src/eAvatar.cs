/*
 * The playable characters, numbered like CharacterManager's character index (Hugo is 0, Hugolina
 * 1). None stands for "no character chosen".
 */
public enum eAvatar
{
    None = -1,
    Hugo = 0,
    Hugolina = 1,
}
