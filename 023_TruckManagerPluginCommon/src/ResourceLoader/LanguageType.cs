/*
 * Lists supported UI languages, each tagged with a culture name; English is 0 and the others
 * follow.
 */
#region Using
using System.Runtime.CompilerServices;
#endregion

namespace TruckManagerPlugin.Common.ResourceLoader
{
    #region Class LanguagesType
    public enum LanguageType
    {
        [Location("en-US")]
        English = 0,
        [Location("zh-CN")]
        SimpeChinese,
        [Location("zh-TW")]
        TraditionalChinese
    }
    #endregion
}
