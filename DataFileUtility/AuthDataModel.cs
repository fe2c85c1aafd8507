/*
 * Binding model for the authorization screen. The constructor fills AuthCollectionView with every
 * non-expired Auth that AuthManager holds. The user types a device serial, a function code and a
 * key number. DeviceID is derived from the last six characters of the serial, and GetAuth joins
 * the fixed software ID, function code, DeviceID and key number into a serial string before
 * passing it to AuthManager.CreateAuth. GetCurrentAuthIndex maps AuthManager's current Auth to a
 * row in the collection, so the view can preselect it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MelviRix.SerialNo;

namespace DataFileUtility
{
    /// <summary>
    /// 说明：认证信息界面用绑定对象
    /// </summary>
    class AuthDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 画面显示用的集合列表
        /// </summary>
        public ObservableCollection<AuthItem> AuthCollectionView{ get; set; }

        /// <summary>
        /// 装置序列号
        /// </summary>
        public string DeviceSerialNo
        {
            get
            {
                return deviceSerialNo;
            }
            set
            {
                deviceSerialNo = value;
                // The stored serial is upper-cased, so "ab1234567" is kept and shown as
                // "AB1234567".
                deviceSerialNo = deviceSerialNo.ToUpper();
                OnPropertyChanged("DeviceSerialNo");

                // DeviceID has no backing field and is computed from DeviceSerialNo, so its change
                // is raised here for bindings to refresh it.
                OnPropertyChanged("DeviceID");
            }
        }


        /// <summary>
        /// 软件ID
        /// </summary>
        public string SoftwareID
        {
            get
            {
                // This getter has no setter, so the software ID is always the field's initial
                // value.
                return softwareId;
            }
        }

        /// <summary>
        /// 功能码
        /// </summary>
        public string FunctionCode
        {
            get
            {
                return functionCode;
            }
            set
            {
                functionCode = value;
                OnPropertyChanged("FunctionCode");
            }
            
        }



        /// <summary>
        /// 装置识别码
        /// </summary>
        public string DeviceID
        {
            get
            {
                // This value is recomputed on every read from the current serial.
                return GetDeviceIDCode(DeviceSerialNo);
            }
        }

        /// <summary>
        /// 密钥编号
        /// </summary>
        public string KeyNo
        {
            get
            {
                return keyNo;
            }
            set
            {
                keyNo = value;
                OnPropertyChanged("KeyNo");
            }
        }


        string deviceSerialNo = "";
        string softwareId = "905";
        string functionCode = "";
        string deviceID = "";
        string keyNo = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AuthDataModel()
        {
            // Expired authorizations are left out, so row indexes here do not match AuthManager's
            // indexes.
            AuthCollectionView = new ObservableCollection<AuthItem>();

            int authNum = AuthManager.GetAuthNum();
            for (int i = 0; i < authNum; i++)
            {
                Auth auth = AuthManager.GetAuthByIndex(i);
                if (!auth.Expired)
                {
                    AuthCollectionView.Add(new AuthItem(auth));
                }
            }
        }

        /// <summary>
        /// 获取当前认证信息的序列号索引号
        /// </summary>
        /// <returns></returns>
        public int GetCurrentAuthIndex()
        {
            int currentIndex = -1;

            Auth currentAuth = AuthManager.GetCurrentAuth();

            if(AuthCollectionView != null && currentAuth != null)
            {
                // The `currentIndex < 0` test ends the loop at the first row whose device serial
                // matches. The result stays -1 when the collection is empty, nothing matches, or
                // there is no current Auth.
                for (int i=0;i<AuthCollectionView.Count && currentIndex < 0;i++)
                {
                    if(AuthCollectionView[i].Auth.DeviceSerialNo == currentAuth.DeviceSerialNo)
                    {
                        currentIndex = i;
                    }
                }
            }
            return currentIndex;
        }

        /// <summary>
        /// シリアルNoを取得する
        /// </summary>
        /// <returns></returns>
        public Auth GetAuth()
        { 
            // The model's serial and the assembled serial string are passed as they stand. Whether
            // the result is null for bad input is decided by AuthManager.CreateAuth.
            return AuthManager.CreateAuth(DeviceSerialNo, GetSerialNo());
        }

        #region private methods
        /// <summary>
        /// シリアルNoを取得する
        /// </summary>
        /// <returns></returns>
        private string GetSerialNo()
        {
            // Empty parts keep their hyphens, so an empty function code and key number produce
            // "<software>--<DeviceID>-".
            return SoftwareID + "-" + FunctionCode + "-" + DeviceID + "-" + KeyNo;
        }

        /// <summary>
        /// 获取装置识别码
        /// </summary>
        /// <param name="deviceSerialNo">装置序列号</param>
        /// <returns>装置识别码</returns>
        private string GetDeviceIDCode(string deviceSerialNo)
        {
            string id = "";
            // Only the last six characters are kept: "AB1234567" gives "234567". A serial of six
            // characters or fewer, including an empty one, is returned unchanged.
            if (deviceSerialNo.Length > 6)
            {
                id = deviceSerialNo.Substring(deviceSerialNo.Length - 6, 6);
            }else{
                id = deviceSerialNo;
            }
            return id;
        }
        #endregion

        /// <summary>
        /// 属性改变事件实体
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性改变事件触发
        /// </summary>
        /// <param name="name">改变属性名</param>
        public void OnPropertyChanged(string name)
        {
            // The null check keeps property changes from failing before any view has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
