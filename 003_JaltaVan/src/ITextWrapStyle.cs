/// <summary>
/// Describes a named wrapping style that outputs wrapped text and reports success as a boolean.
/// </summary>
public interface ITextWrapStyle
{
	string name { get; }

	bool WrapText(string text, out string finalText, int maxLineCount, bool keepCharCount, bool wrapLineColors, bool useEllipsis = false);
}
