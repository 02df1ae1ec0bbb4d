/*
 * Language codes numbered in declared order, from en_US 0 to ko_KR 8.
 */
namespace BundleGUI.Activation.Enums
{
    public enum LanguageType
    {
        en_US = 0,
        ja_JP,
        zh_CN,
        zh_TW,
        de_DE,
        fr_FR,
        zh_HK,
        it_IT,
        ko_KR
    }
}
