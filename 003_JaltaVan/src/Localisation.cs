/*
 * Lists language codes, plus a Gibberish entry, nested inside the Localisation class.
 */
using FFData.Localisation;

public class Localisation
{
	public enum LanguageEnum
	{
		da,
		de,
		en,
		es,
		fi,
		fr,
		it,
		ja,
		ko,
		nl,
		no,
		pl,
		pt,
		pt_br,
		ru,
		sv,
		th,
		tr,
		us,
		vi,
		zh_cn,
		zh_tw,
		Gibberish
	}
}
