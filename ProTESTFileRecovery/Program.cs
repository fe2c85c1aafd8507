/*
 * Console tool that recovers interrupted test data files. It pairs each .ptf data file in a temp
 * folder with its .mrk mark file by the numeric second part of the name, rebuilds the data file
 * from the pair, and moves it into a work folder derived from the matching database test. Tests
 * too old to resume are marked canceled with their recovered end time. When a paired "-2" dual
 * file exists, it is also recovered, and a copy of the test is inserted instead. The IDs of tests
 * returned by the merge step are written to the console as a comma-terminated list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;

using MelviRix.Log;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Test.DBAccess;
using MelviRix.Test.Base;

namespace ProTESTFileRecovery
{
    class Program
    {
        /// <summary>
        /// Expects the work folder as args[0] and reads recovery files from its "temp" subfolder;
        /// with no argument, args[0] throws before logging starts.
        /// </summary>
        static void Main(string[] args)
        {
            DataHelper.NUM_WavePerGroup = 100;
            ConfigdataEntities dbContext = new ConfigdataEntities();
            LogWriter.SetSoftwareName(@"DAQTestFileRecovery");
            // Logs go to a "log" folder beside the running executable.
            LogWriter.SetPath(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"/log/", "Log.txt");

            string recoverPath = args[0] + @"/temp";

            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, @"Start DAQTestFileRecovery");

            // The comma-terminated ID list, for example "15,22,", is written without a newline; an
            // empty string means nothing was recovered.
            string ids = RecoveryTestFileData(dbContext, args[0], recoverPath);
            Console.Write(ids);

            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, @"Recovered file IDs: " + ids);

            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, @"Stop DAQTestFileRecovery");

            LogWriter.Instance.FinalizeLog();
        }

        /// <summary>
        /// Recover file data
        /// </summary>
        public static string RecoveryTestFileData(ConfigdataEntities dbContext, string workPath, string recoverPath)
        {
            // Gets its result by collecting mark files first, then matching data files to them;
            // any exception ends the whole scan and returns whatever IDs were gathered up to that
            // point.
            string ids = "";
            try
            {
                DirectoryInfo recoverDir = new DirectoryInfo(recoverPath);

                Dictionary<long, string> markTempDict = new Dictionary<long, string>();
                
                foreach (var markTemp in GetFiles(recoverDir, "*.*"))
                {
                    if (markTemp.Extension == ".mrk")
                    {
                        // A name like "run_12_a.ptf.mrk" splits into parts whose second part,
                        // "12", is the ID; a non-numeric second part makes Int64.Parse throw,
                        // which aborts the run through the outer catch.
                        string[] nameParts = markTemp.Name.Split('_');
                        if (nameParts.Length > 1)
                        {
                            long id = Int64.Parse(nameParts[1]);

                            // Only the first mark file seen for an ID is kept; later ones with the
                            // same ID are ignored for merging.
                            if (!markTempDict.ContainsKey(id))
                            {
                                markTempDict.Add(id, markTemp.FullName);
                            }
                        }
                    }
                }

                if (markTempDict.Count > 0)
                {
                    FileInfo[] files = GetFiles(recoverDir, "*.*");
                    if (files != null && files.Length > 0)
                    {
                        foreach (FileInfo file in files)
                        {
                            if (file.Extension == ".ptf")
                            {
                                string[] nameParts = file.Name.Split('_');
                                if (nameParts.Length > 1)
                                {
                                    long id = Int64.Parse(nameParts[1]);

                                    foreach (long id2 in markTempDict.Keys)
                                    {
                                        // Both the ID and the path must match: "x_12.ptf.mrk"
                                        // starts with "x_12.ptf", so a mark file only pairs with
                                        // the data file whose full name is its own prefix.
                                        if (id == id2 && markTempDict[id2].StartsWith(file.FullName))
                                        {
                                            long testID = -1;
                                            if (MergeFile(dbContext, id2, file.FullName, markTempDict[id2], workPath, out testID))
                                            {
                                                // Each success adds the ID and a trailing comma, so
                                                // the list always ends with a comma when it is not
                                                // empty.
                                                ids += testID.ToString() + ",";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //  Delete temp data file
                    foreach (string markTempFile in markTempDict.Values)
                    {
                        if (File.Exists(markTempFile)) File.Delete(markTempFile);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format(@"Failed to MergeFile(), workPath:{0}, recoverPath:{1}, ex:{2}", workPath, recoverPath, ex.Message));
            }

            return ids;
        }

        /// <summary>
        /// Merge main data file and temporary data file
        /// </summary>
        private static bool MergeFile(ConfigdataEntities dbContext, long id, string mainFilePath, string markTempFilePath, string workPath, out long testID)
        {
            // Returns true only for a recoverable single file or a successfully inserted dual
            // copy; testID may still have been set when false is returned after an exception.
            bool result = false;
            testID = -1;

            try
            {
                //  Check dual data file
                string dualFilePath = "";
                bool dualFileExists = IsDualDataFileExist(mainFilePath, out dualFilePath);
                string dualMarkTempFilePath = dualFilePath + ".mrk";

                // A test that has a dual file is never treated as recoverable here; the dual
                // branch below decides the result instead.
                bool isRecoverable = !dualFileExists && IsRecoverableTest(mainFilePath);

                DateTime recoverEndTime = DateTime.Now;
                if (File.Exists(mainFilePath) && File.Exists(markTempFilePath))
                {
                    FileDataProvider mainDataProvider = new FileDataProvider();
                    mainDataProvider.RecoverFile(mainFilePath, markTempFilePath);

                    // The end time is the origin plus one interval per data point; with Interval
                    // 0.5 and 7200 points it is 3600 seconds after OriginTime. If either file is
                    // missing, the current time is used.
                    recoverEndTime = mainDataProvider.OriginTime.AddSeconds(mainDataProvider.Interval * mainDataProvider.FileDataNum);
                }

                string relativePath;
                UpdateEndTime(dbContext, id, isRecoverable, recoverEndTime, out relativePath, out testID);

                // Paths are joined by plain concatenation, so the relative path is expected to
                // carry its own separators.
                string workFolder = workPath + relativePath;

                //  Create work folder
                if (!Directory.Exists(workFolder)) Directory.CreateDirectory(workFolder);

                string destPath = workFolder + Path.GetFileName(mainFilePath);
                // Any file already at the destination is overwritten.
                if (File.Exists(destPath)) File.Delete(destPath);
                File.Move(mainFilePath, destPath);
                result = isRecoverable;

                //  Recover dual test
                if (dualFileExists && File.Exists(dualFilePath) && File.Exists(dualMarkTempFilePath))
                {
                    FileDataProvider dualDataProvider = new FileDataProvider();
                    dualDataProvider.RecoverFile(dualFilePath, dualMarkTempFilePath);

                    string dualDestPath = workFolder + Path.GetFileName(dualFilePath);
                    if (File.Exists(dualDestPath)) File.Delete(dualDestPath);
                    File.Move(dualFilePath, dualDestPath);

                    // The new test's ID replaces the one from UpdateEndTime, so the caller reports
                    // the inserted copy.
                    result = CreateRecoverTest(dbContext, id, out testID);
                }

                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("Recover test, id:{0}, src_path:{1}, dst_path:{2}, recoverable:{3}", id, mainFilePath, workFolder, isRecoverable));

            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Failed to MergeFile(), id:{0}, path:{1}, ex:{2}", id, mainFilePath, ex.Message));
            }

            return result;
        }

        private static void UpdateEndTime(ConfigdataEntities dbContext, long id, bool recoverable, DateTime endTIme, out string relativePath, out long testID)
        {
            TestSetting test = null;
            // Nothing checks test for null here, so a missing test throws on the next access and
            // is caught and logged by MergeFile.
            DBTest.GetItemByRefID(dbContext, id, ref test);

            // Recoverable tests keep their status and end time; only non-recoverable ones are
            // closed as canceled with the recovered end time.
            if (!recoverable)
            {
                test.EndTime = endTIme;

                DBTest.UpdateTestStatus(dbContext, test.ID, TestRunStatus.CANCELED, test.StartTime, test.EndTime);
            }

            relativePath = test.MakeRelativeFilePath();
            testID = test.ID;
        }

        /// <summary>
        /// Create recover test
        /// </summary>
        private static bool CreateRecoverTest(ConfigdataEntities dbContext, long id, out long testID)
        {
            //  Get test
            testID = -1;
            TestSetting test = null;
            // Succeeds only if the lookup reports success and returns a test.
            bool result = DBTest.GetItemByRefID(dbContext, id, ref test) && test != null;
            if (result)
            {
                // Reuses the loaded object as a fresh test: the "_recover" suffix, cleared times
                // and CREATED status make it a new, not-yet-run entry, and Add writes the new ID
                // into testID.
                test.Name = test.Name + "_recover";
                test.StartTime = DateTime.MinValue;
                test.EndTime = DateTime.MinValue;
                test.Status = TestRunStatus.CREATED;

                //  Insert new test
                result = DBTest.Add(dbContext, test, ref testID);                
            }

            return result;
        }

        private static FileInfo[] GetFiles(DirectoryInfo dirInfo, string filter)
        {
            FileInfo[] files = null;

            try
            {
                // On any error the failure is logged and an empty array is returned, so callers
                // never get null from this method.
                files = dirInfo.GetFiles(filter);
            }
            catch (Exception ex)
            {
                files = new FileInfo[0];
                LogWriter.Instance.WriteToLog(ex);
            }

            return files;
        }

        /// <summary>
        /// Check test is recoverable
        /// Recoverable test defined one day is recoverable
        /// </summary>
        private static bool IsRecoverableTest(string filePath)
        {
            bool ret = false;

            int recoverableSetting = 0;
            string value = ConfigurationManager.AppSettings["Recoverable"];
            // Setting "Recoverable" to 0 turns recovery off; an empty or unparsable value leaves
            // it on.
            if (!String.IsNullOrEmpty(value) && Int32.TryParse(value, out recoverableSetting) && recoverableSetting == 0)
            {
                ret = false; // ignore recover dual data file
            }
            else
            {
                // get recoverable test interval seconds, default value 86400
                int recoverInterval = GetRecoverableDataNum();

                if (File.Exists(filePath))
                {
                    FileDataProvider dataProvider = new FileDataProvider();
                    if (dataProvider.OpenReader(filePath))
                    {
                        try
                        {
                            dataProvider.ReadMainInfo(false, -1);

                            DateTime endTime = dataProvider.OriginTime.AddSeconds(dataProvider.FileDataNum * dataProvider.Interval);

                            // The elapsed time since the last data point is divided by the sample
                            // interval, so the limit is counted in intervals. With Interval 2 and
                            // 100000 seconds elapsed, 50000 < 86400 makes the test recoverable.
                            ret = (DateTime.Now - endTime).TotalSeconds / dataProvider.Interval < recoverInterval;
                        }
                        finally
                        {
                            // The reader is closed even if reading the header throws.
                            dataProvider.CloseReader();
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Is dual data file exist
        /// if data file path is XXX.ptf, XXX-2.ptf is dual data file
        /// this only for backup data file and dual data file
        /// </summary>
        private static bool IsDualDataFileExist(string filePath, out string dualFilePath)
        {
            string folder = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string ext = Path.GetExtension(filePath);

            // The mapping is symmetric: "X.ptf" checks for "X-2.ptf", and "X-2.ptf" checks for
            // "X.ptf". dualFilePath is set even when the file is absent.
            if (fileName.EndsWith(@"-2"))
            {
                dualFilePath = Path.Combine(folder, fileName.Substring(0, fileName.Length - 2) + ext);
            }
            else
            {
                dualFilePath = Path.Combine(folder, fileName + @"-2" + ext);
            }

            return File.Exists(dualFilePath);
        }

        private static int GetRecoverableDataNum()
        {
            int numSecondPerDay = 60 * 60 * 24;

            string config = ConfigurationManager.AppSettings["RecoverDataNum"];

            int numSecondPerDayFromConfig = numSecondPerDay;
            // A value that fails to parse leaves the default of 86400 in place. Any parsed value,
            // including zero or a negative number, replaces it.
            if (!String.IsNullOrEmpty(config) && Int32.TryParse(config, out numSecondPerDayFromConfig))
            {
                // should be N times of day
                numSecondPerDay = numSecondPerDayFromConfig;
            } 

            return numSecondPerDay;
        }
    }
}
