/*
 * Short names the game's scripts use for types nested in other classes.
 */
global using eCloudActionRequired = UserBase<User>.eCloudActionRequired;
