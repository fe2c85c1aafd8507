/*
 * Row object for the authorization grid. It wraps one Auth and exposes read-only strings for the
 * device serial, the ID code and the permission description, plus a flag that enables the change
 * button. Every getter returns an empty string or false when Auth is null. No property raises
 * PropertyChanged, so a row does not refresh itself; the list is rebuilt instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using MelviRix.SerialNo;

namespace DataFileUtility
{
    /// <summary>
    /// 说明：画面列表显示对象
    /// </summary>
    class AuthItem:INotifyPropertyChanged
    {
        public Auth Auth;

        /// <summary>
        /// プロパティ：GM10序列号
        /// </summary>
        public string GM10SerialNo
        {
            get
            {
                string sno = "";

                // With no Auth, the column shows an empty string instead of failing.
                if (Auth != null)
                {
                    sno = Auth.DeviceSerialNo;
                }
                return sno;
            }
        }


        // プロパティ：GM10識別コード
        public string GM10IDCode
        {
            get
            {
                string iCode = "";
                if (Auth != null)
                {
                    iCode = Auth.DeviceIDCode;
                }

                return iCode;
            }
        }


        /// <summary>
        /// プロパティ：ファイル変換機能いかどうか
        /// </summary>
        public string AuthDescription
        {
            get
            {
                return GetAuthDescription(Auth);
            }
        }

        /// <summary>
        /// プロパティ:
        /// </summary>
        public bool ChangeButtonEnable
        {
            get
            {
                bool isEnable = false;
                if (Auth != null)
                {
                    // The change button is enabled only for a non-trial Auth whose function code
                    // is not 1.
                    isEnable = 
                        Auth.IsTrial            ==false && 
                        Auth.FunctionCode       !=1;
                }
                return isEnable;
            }
        }

        public AuthItem(Auth auth)
        {
            Auth = auth;
        }

        /// <summary>
        /// 获取用户认证权限列表
        /// </summary>
        /// <param name="auth">认证信息</param>
        /// <returns>权限描述列表</returns>
        public string GetAuthDescription(Auth auth)
        {
            List<string> authList = new List<string>();
            // FileConvert is the only permission checked here, so the description is either empty
            // or the single FileConvert resource string.
            if (auth != null && auth.CheckAuth(AuthFunctionCode.FileConvert))
            {
                authList.Add(Resource.IDS_FileConvert);
            }

            // Several entries would be joined as "a,b". With one entry there is no comma, and with
            // none the result is "".
            return string.Join(",", authList);
        }

        /// <summary>
        /// プロパティ改此事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if(this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
