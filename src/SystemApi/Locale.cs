/*
 * Locales as Windows locale identifiers, for example 0x0409 for English, with 0 as Default.
 */
namespace NationalInstruments.SystemApi
{
    public enum Locale : int
    {
        Default = 0,
        ChineseTraditional = 0x0404,
        ChineseSimplified = 0x0804,
        English = 0x0409,
        French = 0x040C,
        German = 0x0407,
        Japanese = 0x0411,
        Korean = 0x0412
    }
}
