using System;
using System.Configuration;
using MelviRix.Test.Base;

namespace ProTESTApp
{
    /// <summary>
    /// The client's skin and language, from its .config (SkinStyle, Language); the dark skin and
    /// Chinese when unset.
    /// </summary>
    public class SystemSetting
    {
        private static readonly SystemSetting setting = new SystemSetting();

        public static SystemSetting Setting
        {
            get { return setting; }
        }

        public static int GetConfigSkinStyle()
        {
            SystemSkin skin;
            Enum.TryParse(ConfigurationManager.AppSettings["SkinStyle"], out skin);
            return (int)skin;
        }

        public SystemLanguage GetSystemLanguage()
        {
            SystemLanguage language;
            Enum.TryParse(ConfigurationManager.AppSettings["Language"], out language);
            return language;
        }
    }

    public enum SystemSkin
    {
        DarkSkin,
        WhiteSkin,
    }
}
