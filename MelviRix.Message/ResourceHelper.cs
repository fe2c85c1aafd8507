/*
 * Looks up localized strings by key from the assembly's "MelviRix.Message.Resource" resources
 * through one shared helper instance. Overloads for error, warning, message and instant message
 * codes build an "IDS_"-prefixed key from the enum name and pass it to the string overload, which
 * queries a static ResourceManager. That manager is created together with the instance on the
 * first read of Helper, so lookups depend on Helper having been read first.
 */
using System;
using System.Resources;
using System.Reflection;

namespace MelviRix.Message
{
    /// <summary>
    /// リソースヘルパークラス
    /// 使用例:
    ///   String name = ResourceHelper.Helper.GetString("Name");
    /// </summary>
    public class ResourceHelper
    {
        #region Private Fields
        /// <summary>
        /// Shared by every instance; stays null until the Helper getter runs.
        /// </summary>
        private static ResourceManager rm;
        private static ResourceHelper helper;
        #endregion

        #region Public Properties
        public static ResourceHelper Helper
        {
            get
            {
                if (helper == null)
                {

                    // Same base name and assembly as the generated Resource class, so both read
                    // the same resource table.
                    rm = new ResourceManager("MelviRix.Message.Resource", typeof(Resource).Assembly);
                    helper = new ResourceHelper();
                }

                return helper;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// IDをキーにリソースを取得する
        /// </summary>
        /// <param name="ID"></param>
        /// <returns>IDに該当するリソース</returns>
        public string GetString(string ID)
        {
            // Uses the current UI culture and returns null when no resource has this key.
            return rm.GetString(ID);
        }

        /// <summary>
        /// エラー番号に対し対応する文字列を
        /// 取得する
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetString(ErrorCode code)
        {
            // Enum ToString gives the member name, or digits for an undefined value, so a value of
            // 999 yields the key "IDS_999".
            string key = String.Format("IDS_{0}", code.ToString());
            return GetString(key);
        }

        /// <summary>
        /// 警告番号に対し対応する文字列を
        /// 取得する
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetString(WarningCode code)
        {
            string key = String.Format("IDS_{0}", code.ToString());
            return GetString(key);
        }

        /// <summary>
        /// メッセージ番号に対し対応する文字列を
        /// 取得する
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetString(MessageCode code)
        {
            string key = String.Format("IDS_{0}", code.ToString());
            return GetString(key);
        }

        /// <summary>
        /// メッセージ番号に対し対応する文字列を
        /// 取得する
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetString(InstantMessageCode code)
        {
            string key = String.Format("IDS_{0}", code.ToString());
            return GetString(key);
        }
        #endregion

        #region Constructor
        public ResourceHelper()
        {
        }
        #endregion
    }
}
