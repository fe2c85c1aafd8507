/*
 * Tracks a trial period in a small binary file under the common application data folder. The file
 * holds a validity flag and two DateTime values, the creation time and the last-check time. On the
 * first call, CheckTrial creates the file and reports not overdue. Later calls read the file and
 * mark the trial overdue once it is older than 30 days, or when the stored last-check time is more
 * than an hour after the current clock. While the flag is still true, the file is rewritten with
 * the flag, the creation time and now. CheckTrial returns true when the trial is overdue.
 */
using MelviRix.Log;
using System;
using System.IO;
using System.Windows;

namespace DataFileUtility
{
    /// <summary>
    /// 说明：体验版检查
    /// </summary>
    class TrialChecker
    {
        /// <summary>
        /// Instance initialiser that uses the static trialCheckRoot, which is already set because
        /// static fields are initialised before any instance is built.
        /// </summary>
        string trialCheckDir = Path.Combine(trialCheckRoot, "059ld");
        string fileName = "LAIRT";

        /// <summary>
        /// Starts as true, so any path that fails before setting it reports the trial as overdue.
        /// </summary>
        bool TrialOverdueStatus = true;

        public TrialChecker()
        {}

        /// <summary>
        /// 检查是否满足体验版条件
        /// </summary>
        /// <returns>true-为体验版，false-非体验版</returns>
        public bool CheckTrial()
        {
            FileInfo fi = new FileInfo(Path.Combine(trialCheckDir, fileName));

            // The file's existence alone decides between a first-run setup and an expiry check.
            if (!fi.Exists)
            {
                CreateNewExpire(fi);
            }
            else
            {
                CheckExpire(fi);
            }

            return TrialOverdueStatus; //是否过期
        }

        /// <summary>
        /// Folder under CommonApplicationData that holds trialCheckDir. CreateNewExpire also
        /// changes its timestamps and attributes.
        /// </summary>
        private static string trialCheckRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "{2B1EF105-0612-4299-8E32-2D82F12D17F2}");

        /// <summary>
        /// 创建一个新的试用版期限文件
        /// </summary>
        /// <param name="fi"></param>
        private void CreateNewExpire(FileInfo fi)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(trialCheckDir);

                if (!di.Exists)
                {
                    di.Create();
                }

                // If creating the folder or the file throws, the empty catch leaves
                // TrialOverdueStatus true.
                Stream s = fi.Create();

                // Not overdue is set before anything is written, so a failure later in this block
                // still reports not overdue for this call.
                TrialOverdueStatus = false;

                BinaryWriter bw = new BinaryWriter(s);

                // Record layout read back by CheckExpire: a one-byte flag, then the creation time
                // and the last-check time, each as a 64-bit DateTime.ToBinary value.
                bw.Write(true); //未过期

                DateTime time = DateTime.Now;

                bw.Write(time.ToBinary()); //创建时间
                bw.Write(time.ToBinary()); //最后更新时间

                bw.Close();

                s.Close();

                // The file, folder and root timestamps are moved 30 days back. CheckExpire reads
                // only the stored values, not these file-system times.
                fi.CreationTime = DateTime.Now.AddDays(-30);

                di.CreationTime = DateTime.Now.AddDays(-30);

                Directory.SetCreationTime(trialCheckRoot, DateTime.Now.AddDays(-30));
                Directory.SetLastWriteTime(trialCheckRoot, DateTime.Now.AddDays(-30));

                FileInfo fi_root = new FileInfo(trialCheckRoot);
                // The Hidden flag is added to the root folder's existing attributes.
                File.SetAttributes(trialCheckRoot, fi_root.Attributes | FileAttributes.Hidden);
            }
            catch
            { }
        }


        /// <summary>
        /// 更新过期检查时间
        /// </summary>
        /// <param name="fi"></param>
        private void CheckExpire(FileInfo fi)
        {
            DateTime cdat = DateTime.MinValue;
            DateTime udat = DateTime.MaxValue;
            // If reading fails, the empty catch leaves isEffective false, which is treated as
            // overdue below.
            bool isEffective = false;

            try
            {
                Stream s = fi.Open(FileMode.Open, FileAccess.ReadWrite);

                BinaryReader br = new BinaryReader(s);

                // Fields are read in the order CreateNewExpire and UpdateCheckTime write them.
                isEffective = br.ReadBoolean();
                cdat = DateTime.FromBinary(br.ReadInt64());
                udat = DateTime.FromBinary(br.ReadInt64());

                br.Close();
                s.Close();

            }
            catch
            {}

            if (isEffective)
            {
                // The stored last-check time more than one hour ahead of now counts as a changed
                // clock: last-check 10:00 with now 08:30 gives 1.5 hours, so overdue. More than 30
                // days since the stored creation time is also overdue.
                if ((udat - DateTime.Now).TotalHours > 1 || (DateTime.Now - cdat).TotalDays > 30)
                {
                    // 时间被修改
                    TrialOverdueStatus = true;
                    isEffective = false;
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Trial is overdue.");
                }
                else
                {
                    // 未过期
                    TrialOverdueStatus = false;
                }

                // When the trial is found overdue, false is written to the flag, so every later
                // check takes the else branch straight away.
                UpdateCheckTime(fi, cdat, udat, isEffective);
            }
            else
            {
                // The flag is already false or unreadable, so the file is left untouched and the
                // trial stays overdue.
                TrialOverdueStatus = true;
            }

        }

        /// <summary>
        /// 更新检查时间
        /// </summary>
        /// <param name="fi">文件信息</param>
        /// <param name="cdat">创建时间</param>
        /// <param name="udat">更新时间</param>
        /// <param name="isEffective">是否过期</param>
        private void UpdateCheckTime(FileInfo fi,DateTime cdat,DateTime udat,bool isEffective)
        {
            try
            {
                Stream s = fi.Open(FileMode.Open, FileAccess.ReadWrite);

                BinaryWriter bw = new BinaryWriter(s);

                // The stored last-check time is always replaced with the current time.
                udat = DateTime.Now;

                // Writing starts at offset 0 and overwrites the same 17-byte record in place.
                bw.Write(isEffective);
                bw.Write(cdat.ToBinary());
                bw.Write(udat.ToBinary());

                bw.Close();
                s.Close();
            }
            catch
            { }
        }

    }
}
