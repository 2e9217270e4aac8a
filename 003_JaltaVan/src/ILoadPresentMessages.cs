/// <summary>
/// Declares two parameterless callbacks for the moments before and after a load presentation.
/// </summary>
public interface ILoadPresentMessages
{
	void OnWillPresentForLoad();

	void OnDidPresentForLoad();
}
