/// <summary>
/// A breakable track object; its validation runs the base check, then throws ValidationException
/// unless both model and collision prefab paths are set.
/// </summary>
public class BreakableObjectData : TrackObjectData
{
  public override void MirrorAboutSpline()
  {
    base.MirrorAboutSpline();
  }

  public override void RunValidation()
  {
    base.RunValidation();

    // model
    if (string.IsNullOrEmpty(modelPrefabPath))
    {
      throw new ValidationException("Expected a modelPrefabPath", gameObject, null);
    }
    if (string.IsNullOrEmpty(collisionPrefabPath))
    {
      throw new ValidationException("Expected a collisionPrefabPath", gameObject, null);
    }
  }
}
