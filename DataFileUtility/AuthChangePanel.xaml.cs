/*
 * Panel hosted in the change-authorization dialog: it pre-fills the software ID and device ID
 * boxes from the given Auth and leaves the function code and key number blank for the user. The
 * caller then reads back the hyphen-joined serial and asks whether that serial must be validated.
 */
using MelviRix.SerialNo;
using System.Windows;
using System.Windows.Controls;

namespace DataFileUtility
{
    /// <summary>
    /// AuthChangePannel.xaml の相互作用ロジック
    /// </summary>
    public partial class AuthChangePanel : UserControl
    {
        public AuthChangePanel(Auth auth)
        {
            InitializeComponent();

            tbSoftwareID.Text = auth.SoftWareIDCode;
            tbFunctionCode.Text = "";
            tbDeviceIDCode.Text = auth.DeviceIDCode;
            tbKeyNo.Text = "";
        }

        /// <summary>
        /// シリアルナンバを取得する
        /// </summary>
        /// <returns></returns>
        public string GetSerialNo()
        {
            string serialno = "";

            // The four box values are joined with hyphens, and empty boxes still keep their
            // separators: boxes "S", "", "D", "" give "S--D-".
            serialno += tbSoftwareID.Text + "-" + tbFunctionCode.Text + "-" + tbDeviceIDCode.Text + "-" + tbKeyNo.Text;

            return serialno;
        }

        /// <summary>
        /// ファンクションコードを判断して試用版かどうか検査する
        /// </summary>
        /// <returns></returns>
        public bool NeedCheck()
        {
            bool check = true;
            int code = -1;
            // Text that does not parse keeps check true. Only a function code that parses to
            // exactly 0 skips validation.
            if (int.TryParse(tbFunctionCode.Text,out code))
            {
                check = (code != 0);
            }

            return check;
        }
    }
}
