/*
 * Converts a waveform file, read through the native WDF reader, into two outputs that share the
 * destination's name. The .wvf file holds raw samples written trace after trace, and the .hdr file
 * is a header built from WVFHeaderInfo. ConvertAsync runs Convert on a BackgroundWorker while a
 * busy indicator shows progress, then reports the outcome through the log, a dialog and the
 * postAction callback. Convert opens the reader, reads device and trace metadata in ReadInfo, and
 * streams each trace in chunks of up to 100,000 points. When traces differ in point count, shorter
 * ones are stretched by repeating samples to the longest count, and the header gets one shared
 * resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using MelviRix.Data.WVFFile;
using MelviRix.Log;
using MelviRix.WDFFileAccess;

namespace DataFileUtility
{
    class WDF2WVF
    {
        /// <summary>
        /// Every native query and read uses block 0 of the source file, so no other block is
        /// converted.
        /// </summary>
        private const int blockNo = 0;
        /// <summary>
        /// The native reader handle is set by OpenReader and used by ReadInfo and the read loop in
        /// Convert. CloseReader releases it, and the single field is shared by all of them.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;

        public WDF2WVF()
        {
        }

        /// <summary>
        /// Returns true only when a background conversion was started. When both outputs already
        /// exist, it calls postAction at once and returns false. When the source file is missing,
        /// it does nothing and returns false.
        /// </summary>
        public bool ConvertAsync(string srcFile, string dstFile, Action postAction)
        {
            bool isSuccess = false;
            try
            {
                string hdrFile;
                string wvfFile;
                MakeWVFFileName(dstFile, out hdrFile, out wvfFile);

                if (System.IO.File.Exists(hdrFile) && System.IO.File.Exists(wvfFile))
                {
                    postAction?.Invoke();
                }
                else if (System.IO.File.Exists(srcFile))
                {
                    // At most one of the two outputs can exist here, and it is removed so the new
                    // conversion starts with neither.
                    DeleteWVFFile(dstFile);

                    string message = "数据转换中...";
                    System.ComponentModel.BackgroundWorker work = new System.ComponentModel.BackgroundWorker();
                    work.WorkerReportsProgress = true;
                    // The indicator is used only when the main window implements IBusyIndicator;
                    // otherwise the conversion runs with no visible progress.
                    var busy = Application.Current.MainWindow as MelviRix.Monitor.IBusyIndicator;
                    if (busy != null)
                    {
                        busy.ShowProgressIndicator(message);
                    }
                    work.DoWork += (object s, System.ComponentModel.DoWorkEventArgs args) =>
                    {
                        // Convert runs on the worker thread, and its ConvertErrorCode becomes the
                        // Result that the completion handler reads.
                        args.Result = Convert(work, srcFile, dstFile);
                    };
                    // BackgroundWorker raises this event and the completion event through the
                    // synchronization context captured at RunWorkerAsync. Started from the UI
                    // thread, these handlers can therefore use the window.
                    work.ProgressChanged += (object sender, System.ComponentModel.ProgressChangedEventArgs e) =>
                    {
                        if (busy != null)
                        {
                            busy.UpdateProgressIndicator(e.ProgressPercentage, "");
                        }
                    };
                    work.RunWorkerCompleted += (object s, System.ComponentModel.RunWorkerCompletedEventArgs args) =>
                    {
                        if (busy != null)
                        {
                            busy.HideProgressIndicator();
                        }
                        var errorCode = (ConvertErrorCode)(args.Result);
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Information, $"Convert wdf file, src:{srcFile}, dst:{dstFile}, result:{errorCode}, info:{MakeErrorString(errorCode)}");
                        // None and ConvertPartialChannel both go on to postAction, the partial
                        // case after a message. Any other code shows an error and skips
                        // postAction.
                        if (errorCode == ConvertErrorCode.None)
                        {
                            postAction?.Invoke();
                        }
                        else if (errorCode == ConvertErrorCode.ConvertPartialChannel)
                        {
                            MelviRix.Message.MessageDialog.ShowMessage(Application.Current.MainWindow, MakeErrorString(errorCode));
                            postAction?.Invoke();
                        }
                        else
                        {
                            MelviRix.Message.MessageDialog.ShowError(Application.Current.MainWindow, MakeErrorString(errorCode));
                        }
                    };
                    work.RunWorkerAsync();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, $"Error to convert, src:{srcFile}, dst:{dstFile}, exception:{ex.Message}");
            }

            return isSuccess;
        }

        public ConvertErrorCode Convert(System.ComponentModel.BackgroundWorker work, string srcFile, string dstFile)
        {
            string hdrFile;
            string wvfFile;
            MakeWVFFileName(dstFile, out hdrFile, out wvfFile);

            // OpenReader stores the native handle in the field; everything below depends on it,
            // and the finally block releases it.
            ConvertErrorCode errorCode = OpenReader(srcFile) ? ConvertErrorCode.None : ConvertErrorCode.OpenFileFailed;
            if (errorCode == ConvertErrorCode.None)
            {
                try
                {
                    double percent = 0.0;

                    // 1.) Reader WdfHeaderInfo 
                    WVFDeviceInfo deviceInfo;
                    // A file with no traces counts as an open failure, which also ensures that Max
                    // and Min below have input.
                    errorCode = ReadInfo(out deviceInfo) && deviceInfo != null && deviceInfo.tagInfos.Count > 0 ? ConvertErrorCode.None : ConvertErrorCode.OpenFileFailed;

                    if (errorCode == ConvertErrorCode.None)
                    {
                        int maxBlock = deviceInfo.tagInfos.Max(t => t.blockSize);
                        int minBlock = deviceInfo.tagInfos.Min(t => t.blockSize);

                        // not equal means need calibration
                        bool isCalibMode = maxBlock != minBlock;

                        // expandRatio[i] is how many output points each input point of trace i
                        // covers. With a longest trace of 1000 points, a 400-point trace gets 2.5
                        // and a 1000-point trace gets 1.0.
                        double[] expandRatio = new double[deviceInfo.tagInfos.Count];
                        for (int i = 0; i < deviceInfo.tagInfos.Count; i++)
                        {
                            expandRatio[i] =(double)maxBlock / deviceInfo.tagInfos[i].blockSize;
                        }

                        int convertBlockNum = 0;
                        // 2^31 bytes. The limit is checked after each trace is written, not while
                        // it is being written.
                        long maxBytes = 2147483648;
                        LogWriter.Instance.WriteToLog(EventLogEntryType.Information, $"Convert datafile from:{srcFile}, to:{dstFile}, calibMode:{isCalibMode} in WDF2WVF.Convert()");

                        // 2.) Reader BlockSampleData, then Write to wvf file
                        try
                        {
                            int readMemorySize = 100 * 1000;    // 100K point

                            // One read per 100,000 points of each trace. For example, traces of
                            // 250,000 and 50,000 points give 3 + 1 reads, each adding 22.5% toward
                            // the 90% read phase.
                            int readCount = deviceInfo.tagInfos.Sum(t => (t.blockSize + readMemorySize - 1) / readMemorySize);

                            // 0% - 90% for read WDF file operation
                            double percentPerRead = 90.0 / readCount;

                            // All traces go into this one stream back to back, in trace order.
                            using (var fs = new System.IO.FileStream(wvfFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
                            {
                                using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs))
                                {
                                    // trace loop
                                    WDFResultKind resultKind = WDFResultKind.WDF_OK;
                                    for (int tagIndex = 0; tagIndex < deviceInfo.tagInfos.Count && resultKind == WDFResultKind.WDF_OK; tagIndex++)
                                    {
                                        // The byte width comes from the data type code built in
                                        // ReadInfo: 2 for the 16-bit kinds, 4 for the 32-bit ones,
                                        // and 2 for an unknown type.
                                        int dataSize = CalcDataSize(((WVFTagInfoEx)deviceInfo.tagInfos[tagIndex]).vDataType);
                                        int remainPoints = deviceInfo.tagInfos[tagIndex].blockSize;
                                        long blockStart = 0;

                                        long lastReadCount = 0;
                                        // tempBytes keeps the last sample copied in stretch mode,
                                        // and that sample later pads the tail of the trace.
                                        byte[] tempBytes = new byte[dataSize];
                                        while (remainPoints > 0 && resultKind == WDFResultKind.WDF_OK)
                                        {
                                            byte[] readDatas = null;
                                            long readLen = 0;
                                            // readLength is a point count, not bytes, as is
                                            // remainPoints, which it is compared to; the native call is
                                            // given dataSize for the byte width.
                                            long readLength = readMemorySize;
                                            if (readLength > remainPoints) readLength = remainPoints;

                                            // In this loop a failure ends both the while loop and the
                                            // trace loop and sets errorCode, so no header is written.
                                            resultKind = (WDFResultKind)DL950WDFFileReader.WdfGetScaleWave64(handle, (uint)tagIndex, blockNo, blockStart, readLength, dataSize, ref readLen, out readDatas);
                                            if (resultKind == WDFResultKind.WDF_OK)
                                            {
                                                // Only traces shorter than the longest are
                                                // stretched. In calibration mode, a trace with ratio
                                                // 1.0 is written as read.
                                                if (isCalibMode && expandRatio[tagIndex] > 1.0)
                                                {
                                                    // i is the point's index in the whole trace, not in
                                                    // this chunk, so lastReadCount and the rounding
                                                    // carry over from one chunk to the next.
                                                    for (long i = blockStart; i < blockStart + readLen; i++)
                                                    {
                                                        Array.Copy(readDatas, (i - blockStart) * dataSize, tempBytes, 0, dataSize);

                                                        // rightIndex is the last output index this point
                                                        // fills, and Math.Round rounds halves to even. With
                                                        // ratio 2.5, points 0 to 3 give rightIndex 2, 4, 6
                                                        // and 9. They are therefore written 3, 2, 2 and 3
                                                        // times, giving 10 output points for 4 inputs.
                                                        long rightIndex = (long)Math.Round((i + 1) * expandRatio[tagIndex] - 1);
                                                        // The j < maxBlock bound keeps rounding from giving
                                                        // a trace more than maxBlock output points.
                                                        for (long j = lastReadCount; j <= rightIndex && j < maxBlock; j++)
                                                        {
                                                            bw.Write(tempBytes, 0, dataSize);
                                                        }

                                                        lastReadCount = rightIndex + 1;
                                                    }
                                                }
                                                else
                                                {
                                                    // Unstretched data is written as the whole buffer
                                                    // that the native call returned.
                                                    bw.Write(readDatas, 0, readDatas.Length);
                                                }

                                                // Move to next 
                                                blockStart += readLen;

                                                percent += percentPerRead;
                                                // Progress grows by one read's share for each
                                                // successful chunk, so the read phase ends near 90%
                                                // whatever the trace sizes.
                                                remainPoints -= (int)readLen;
                                                work?.ReportProgress((int)percent);
                                            }
                                            else
                                            {
                                                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, $"Error occured when read wdf file:{srcFile}, {resultKind.ToString()}");
                                                errorCode = ConvertErrorCode.OpenFileFailed;
                                            }
                                        }

                                        // padding tail if exists
                                        if (isCalibMode && expandRatio[tagIndex] > 1.0 && lastReadCount < maxBlock)
                                        {
                                            // Output points left short by rounding are filled with
                                            // copies of the trace's last sample up to maxBlock.
                                            // With ratio 2.5 and 400 points, the last point
                                            // already reaches index 999, so no padding is written.
                                            for (long j = lastReadCount; j < maxBlock; j++)
                                            {
                                                bw.Write(tempBytes, 0, dataSize);
                                            }
                                        }

                                        // A trace that brings the file to 2^31 bytes or beyond is
                                        // already written but not counted. The header below
                                        // therefore leaves it out, and no later trace is read.
                                        if (bw.BaseStream.Position < maxBytes)
                                        {
                                            convertBlockNum++;
                                        }
                                        else
                                        {
                                            errorCode = ConvertErrorCode.ConvertPartialChannel;
                                            LogWriter.Instance.WriteToLog(EventLogEntryType.Error, $"Convert partial channels[{convertBlockNum}], because size[{bw.BaseStream.Position}] exceed 2Gbytes.");
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.Instance.WriteToLog(EventLogEntryType.Error, $"Error occured when write file:{wvfFile}{ex.ToString()}");
                            errorCode = ConvertErrorCode.SaveFileFailed;
                        }

                        // 3.) Make wvf header
                        if (errorCode == ConvertErrorCode.None || errorCode == ConvertErrorCode.ConvertPartialChannel)
                        {
                            // Drops trace metadata beyond the counted traces, so the header
                            // describes only those.
                            if (convertBlockNum < deviceInfo.tagInfos.Count)
                            {
                                deviceInfo.tagInfos.RemoveRange(convertBlockNum, deviceInfo.tagInfos.Count - convertBlockNum);
                            }

                            // In calibration mode every trace now holds maxBlock points. Each
                            // trace gets that size, and the smallest raw resolution among them
                            // becomes both its own and the device's resolution.
                            if (isCalibMode && deviceInfo.tagInfos.Count > 0)
                            {
                                // change minimum resolution
                                deviceInfo.hResolution = deviceInfo.tagInfos.Min(t => ((WVFTagInfoEx)t).hRawResolution);
                                for (int i = 0; i < deviceInfo.tagInfos.Count; i++)
                                {
                                    deviceInfo.tagInfos[i].blockSize = maxBlock;
                                    ((WVFTagInfoEx)deviceInfo.tagInfos[i]).hRawResolution = deviceInfo.hResolution;
                                }
                            }

                            // A header failure turns even a partial conversion into
                            // SaveFileFailed.
                            var result = WriteHeaderFile(hdrFile, deviceInfo);
                            if (result != ConvertErrorCode.None)
                            {
                                errorCode = ConvertErrorCode.SaveFileFailed;
                            }

                            // 100% is reported only when the header step ran; after a read or
                            // write failure, progress stays where it was.
                            work?.ReportProgress(100);
                        }
                    }
                }
                finally
                {
                    // Runs whether Convert finished, failed or threw, so the native handle is
                    // released every time the open succeeded.
                    CloseReader();
                }
            }

            return errorCode;
        }

        private void MakeWVFFileName(string file, out string hdrFile, out string wvfFile)
        {
            // ChangeExtension replaces any existing extension, so "out.wdf" yields "out.hdr" and
            // "out.wvf" in the same folder.
            hdrFile = System.IO.Path.ChangeExtension(file, ".hdr");
            wvfFile = System.IO.Path.ChangeExtension(file, ".wvf");
        }

        /// <summary>
        /// Deletes whichever outputs exist. An exception is logged and gives false, a result that
        /// ConvertAsync ignores.
        /// </summary>
        private bool DeleteWVFFile(string path)
        {
            bool isSuccess = false;
            try
            {
                string hdrFile;
                string wvfFile;
                MakeWVFFileName(path, out hdrFile, out wvfFile);

                if (System.IO.File.Exists(hdrFile))
                {
                    System.IO.File.Delete(hdrFile);
                }
                if (System.IO.File.Exists(wvfFile))
                {
                    System.IO.File.Delete(wvfFile);
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Error occured when delete exist wvf data file:" + path + ex.ToString());
                isSuccess = false;
            }

            return isSuccess;
        }

        private ConvertErrorCode WriteHeaderFile(string headPath, WVFDeviceInfo deviceInfo)
        {
            WVFHeaderInfo header;

            var result = CreateHeaderInfo(deviceInfo, out header);
            // The header is saved only when it was built; a null header or path leaves the result
            // as CreateHeaderInfo returned it.
            if (result == ConvertErrorCode.None && header != null && headPath != null)
            {
                result = header.Save(headPath) ? ConvertErrorCode.None : ConvertErrorCode.SaveFileFailed;
            }
            return result;
        }

        private ConvertErrorCode CreateHeaderInfo(WVFDeviceInfo deviceInfo, out WVFHeaderInfo info)
        {
            info = null;
            ConvertErrorCode errorCode = ConvertErrorCode.None;
            if (deviceInfo.tagInfos.Count <= 0)
            {
                errorCode = ConvertErrorCode.OpenFileFailed;
            }
            else
            {
                WVFHeaderInfo header = new WVFHeaderInfo();

                header.publicInfo.traceTotalNum = deviceInfo.tagInfos.Count;
                // groupNum is the trace count divided by four, rounded up, so 9 traces give 3
                // groups.
                header.publicInfo.groupNum = deviceInfo.tagInfos.Count % 4 == 0 ? deviceInfo.tagInfos.Count / 4 : deviceInfo.tagInfos.Count / 4 + 1;
                // The header's standard block size is the point count of the largest trace.
                header.privateInfo.stdBlockSize = CalcBlockSize(deviceInfo);
                header.privateInfo.stdHResolution = deviceInfo.hResolution;

                // during converting, always 0
                header.privateInfo.startOffsets.Clear();
                // Adds one zero start offset per trace, in trace order.
                deviceInfo.tagInfos.ForEach(tag => header.privateInfo.startOffsets.Add(0));

                header.groups.Clear();
                WVFGroupInfo group = null;

                // Traces fill groups in order, and a new group starts once the current one holds
                // four, so 9 traces give groups of 4, 4 and 1.
                for (int i = 0; i < deviceInfo.tagInfos.Count && errorCode == ConvertErrorCode.None; i++)
                {
                    if (group == null)
                    {
                        group = new WVFGroupInfo();
                        group.blockNum = 1;
                        header.groups.Add(group);
                    }

                    var trace = Convert(deviceInfo, deviceInfo.tagInfos[i]);
                    group.traces.Add(trace);
                    group.traceNum++;

                    if (group.traceNum == 4)
                    {
                        group = null;
                    }
                }

                info = header;
            }

            return errorCode;
        }

        /// <summary>
        /// Copies the per-trace fields, plus the device-wide horizontal offset, unit and trigger
        /// time, into one trace record. The cast requires a WVFTagInfoEx, which is the type
        /// ReadInfo creates.
        /// </summary>
        private static WVFTraceInfo Convert(WVFDeviceInfo device, WVFTagInfo tag)
        {
            WVFTraceInfo info = new WVFTraceInfo();
            WVFTagInfoEx ex = (WVFTagInfoEx)tag;

            info.traceName = tag.name;
            info.blockSize = tag.blockSize;
            info.vResolution = tag.vResolution;
            info.vOffset = tag.vOffset;
            info.vUnit = tag.vUnit;
            // The trace's resolution comes from hRawResolution, which Convert has set to the
            // shared minimum in calibration mode.
            info.hResolution = ex.hRawResolution;
            info.hOffset = device.hOffset;
            info.hUnit = device.hUnit;
            info.triggerTime = device.triggerTime;
            info.vDecimalPoint = tag.vDecimalPoint;

            info.vDataType = ex.vDataType;
            info.vMaxData = ex.vMaxData;
            info.vMinData = ex.vMinData;

            return info;
        }

        private static int CalcBlockSize(WVFDeviceInfo deviceInfo)
        {
            // Starting at int.MinValue makes the first trace set the maximum; CreateHeaderInfo
            // calls this only with at least one trace.
            int maxSize = int.MinValue;

            for (int i = 0; i < deviceInfo.tagInfos.Count; i++)
            {
                if (deviceInfo.tagInfos[i].blockSize > maxSize) maxSize = deviceInfo.tagInfos[i].blockSize;
            }

            return maxSize;
        }

        private bool OpenReader(string path)
        {
            // Success needs both a WDF_OK result and a non-zero handle from the native open.
            bool isSuccess = DL950WDFFileReader.WdfOpenFileEx(ref handle, path, WDFOpenModeKind.wdfOpenModeNormal) == (int)WDFResultKind.WDF_OK && handle != IntPtr.Zero;
            if (!isSuccess)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened when opening wdf reader");
            }
            return isSuccess;
        }

        private void CloseReader()
        {
            // Does nothing when no handle was obtained.
            if (handle != IntPtr.Zero)
            {
                DL950WDFFileReader.WdfCloseFile(ref handle);
            }
        }

        private bool ReadInfo(out WVFDeviceInfo deviceInfo)
        {
            bool isSuccess = false;

            // Without an open handle, deviceInfo is null and the result is false.
            if (handle != IntPtr.Zero)
            {
                uint traceNum = 0;
                WDFResultKind result = (WDFResultKind)DL950WDFFileReader.WdfGetTraceNumber(handle, ref traceNum);

                System.Text.StringBuilder sbDate = new System.Text.StringBuilder(256);
                System.Text.StringBuilder sbTime = new System.Text.StringBuilder(256);
                double hRes = 1.0;

                // Date, time, resolution and offset come from trace 0, and each call runs only
                // while every earlier call returned WDF_OK.
                if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetDate(handle, 0, blockNo, sbDate);
                if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetTime(handle, 0, blockNo, sbTime);
                if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetHResolution(handle, 0, blockNo, ref hRes);

                double hOffset = 0;
                if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetHOffset(handle, 0, blockNo, ref hOffset);

                DateTime triggerTime = DateTime.Now;
                // If parsing fails, TryParse leaves DateTime.MinValue, not Now. hOffset is added
                // to the whole seconds.
                DateTime.TryParse(sbDate.ToString() + " " + sbTime.ToString(), out triggerTime);
                // Rebuilding the DateTime drops fractions of a second before hOffset seconds are
                // added. For example, 12:00:00.7 with hOffset -0.5 becomes 11:59:59.5.
                triggerTime = new DateTime(triggerTime.Year, triggerTime.Month, triggerTime.Day, triggerTime.Hour, triggerTime.Minute, triggerTime.Second).AddSeconds(hOffset);

                deviceInfo = new WVFDeviceInfo()
                {
                    hResolution = hRes,
                    hOffset = hOffset,
                    hUnit = "s",
                    triggerTime = triggerTime,
                    tagInfos = new List<WVFTagInfo>()
                };

                // One 256-character buffer per trace is passed to the native calls to fill.
                System.Text.StringBuilder[] traceNameSBs = new System.Text.StringBuilder[traceNum];
                System.Text.StringBuilder[] vUnitSBs = new System.Text.StringBuilder[traceNum];
                System.Text.StringBuilder[] hUnitSBs = new System.Text.StringBuilder[traceNum];

                // Each trace is read by a chain of calls that stops at the first failure. The
                // trace is still added with the values read so far, and the loop then ends.
                for (uint i = 0; i < traceNum && result == WDFResultKind.WDF_OK; i++)
                {
                    traceNameSBs[i] = new System.Text.StringBuilder(256);
                    hUnitSBs[i] = new System.Text.StringBuilder(256);
                    vUnitSBs[i] = new System.Text.StringBuilder(256);

                    long blockSize = 0;
                    double vResolution = 0.0;
                    double vOffset = 0.0;
                    double rawHResulotion = 1.0;

                    double vMaxData = 0;
                    double vMinData = 0;

                    WDFVDataType vDataType = WDFVDataType.wdfDataTypeSINT16;

                    result = (WDFResultKind)DL950WDFFileReader.WdfGetTraceName(handle, i, traceNameSBs[i]);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetVUnit(handle, i, blockNo, vUnitSBs[i]);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetHUnit(handle, i, blockNo, hUnitSBs[i]);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetRawHResolution(handle, i, blockNo, ref rawHResulotion);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetVResolution(handle, i, blockNo, ref vResolution);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetVOffset(handle, i, blockNo, ref vOffset);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetBlockSize64(handle, i, blockNo, ref blockSize);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetVDataType(handle, i, blockNo, ref vDataType);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetVMaxData(handle, i, blockNo, ref vMaxData);
                    if (result == WDFResultKind.WDF_OK) result = (WDFResultKind)DL950WDFFileReader.WdfGetVMinData(handle, i, blockNo, ref vMinData);
                    // The casts narrow blockSize from 64 to 32 bits and drop the fractional part
                    // of vMaxData and vMinData.
                    deviceInfo.tagInfos.Add(new WVFTagInfoEx()
                    {
                        name = traceNameSBs[i].ToString(),
                        vResolution = vResolution,
                        vOffset = vOffset,
                        vUnit = vUnitSBs[i].ToString(),
                        blockSize = (int)blockSize,
                        vDataType = MakeVDataTypeString(vDataType),
                        hRawResolution = rawHResulotion,
                        vMaxData = (int)vMaxData,
                        vMinData = (int)vMinData,
                    });

                    // Overwrites the device's horizontal unit with trace 0's unit, replacing the
                    // "s" set above.
                    deviceInfo.hUnit = hUnitSBs[0].ToString();
                }
                isSuccess = true;
            }
            else
            {
                deviceInfo = null;
            }
            return isSuccess;
        }

        /// <summary>
        /// Maps the native data type to a three-character code; any type not listed gives an empty
        /// string.
        /// </summary>
        private static string MakeVDataTypeString(WDFVDataType type)
        {
            string strType = "";
            if (type == WDFVDataType.wdfDataTypeSINT16)
            {
                strType = "IS2";
            }
            else if (type == WDFVDataType.wdfDataTypeUINT16)
            {
                strType = "IU2";
            }
            else if (type == WDFVDataType.wdfDataTypeLOGIC16)
            {
                strType = "B16";
            }
            else if (type == WDFVDataType.wdfDataTypeSINT32)
            {
                strType = "IS4";
            }
            else if (type == WDFVDataType.wdfDataTypeUINT32)
            {
                strType = "IU4";
            }
            else if (type == WDFVDataType.wdfDataTypeFLOAT)
            {
                strType = "FS4";
            }
            else if (type == WDFVDataType.wdfDataTypeLOGIC32)
            {
                strType = "B32";
            }
            return strType;
        }

        /// <summary>
        /// Gives the byte width per point for a code from MakeVDataTypeString; an unrecognised or
        /// empty code falls back to 2.
        /// </summary>
        private static int CalcDataSize(string strType)
        {
            int dataSize = 2;

            if (strType == "IS2" || strType == "IU2" || strType == "B16")
            {
                dataSize = 2;
            }
            else if (strType == "IS4" || strType == "IU4" || strType == "FS4" || strType == "B32")
            {
                dataSize = 4;
            }

            return dataSize;
        }

        /// <summary>
        /// Returns user-facing text for the three failure codes; None or any other code gives an
        /// empty string.
        /// </summary>
        private static string MakeErrorString(ConvertErrorCode errorCode)
        {
            string errorMsg = "";
            if (errorCode == ConvertErrorCode.OpenFileFailed)
            {
                errorMsg = "打开数据文件失败。";
            }
            else if (errorCode == ConvertErrorCode.SaveFileFailed)
            {
                errorMsg = "保存数据文件失败。";
            }
            else if (errorCode == ConvertErrorCode.ConvertPartialChannel)
            {
                errorMsg = "由于数据大小超过2G，只有部分通道转换成功。";
            }
            return errorMsg;
        }
    }
}
