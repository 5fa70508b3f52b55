// Stand-in for the I2 Localization asset: the current language.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguageCode { get; set; } = "en";
    }
}
