// Stand-in for the M2H Localization package's LanguageCode: the languages by their ISO 639-1
// code (a few with a region), as the language data in the resources is named.
public enum LanguageCode
{
	INVALID,
	AF, AR, BE, BG, CA, CS, DA, DE, EL, EN, ES, ET, EU, FA, FI, FO, FR, GA, HE, HI, HR, HU, HY,
	ID, IS, IT, JA, KA, KO, LT, LV, MS, NL, NO, PL, PT, PT_BR, RO, RU, SK, SL, SQ, SR, SV, TH, TL,
	TR, UK, VI, ZH, ZH_TW,
}
