/// <summary>
/// Concrete loading screen; its behaviour comes from LoadingScreenBase closed over this type.
/// </summary>
public class LoadingScreen : LoadingScreenBase<LoadingScreen>
{
}
