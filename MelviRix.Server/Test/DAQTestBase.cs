/*
 * Runs one data acquisition test on top of a shared DataEngine. The test setting is loaded from
 * the database when the first session opens the test. Start creates and starts an engine task, and
 * a 100 ms scan thread then pulls new scans and marks from the engine, passes them through a math
 * engine when one is configured, and appends them to a FileDataProvider that is flushed to a
 * temporary .ptf file. Stop and Cancel tear down in a fixed order: stop the scan thread, remove
 * the engine task, then under the writer lock close the recording and write the new run status to
 * the database. Nearly every public member takes the shared ReaderWriterLock, so client reads see
 * a consistent setting, providers and marks while scans write.
 */
using MelviRix.Data.Core;
using MelviRix.Data.Engine;
using MelviRix.Data.Provider;
using MelviRix.Log;
using MelviRix.Math;
using MelviRix.Message;
using MelviRix.Server.Base;
using MelviRix.Test.Base;
using MelviRix.Test.DBAccess;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ErrorCode = MelviRix.Message.ErrorCode;
using EventLogEntryType = MelviRix.Log.EventLogEntryType;

namespace MelviRix.Server.Test
{
	/// <summary>
	/// Data acquisition test management class.
	/// </summary>
	public abstract class DAQTestBase : ITest
	{
		#region member variables

		/// <summary>
		/// Sessions that currently have this test open, keyed by session ID; Open adds an entry
		/// only on success, Close removes it, and IsUnused reports the test unused only while this
		/// is empty.
		/// </summary>
		protected Dictionary<Guid, Session> sessions;
		protected DataEngine engine;
		/// <summary>
		/// Engine task ID recorded by Start when the engine's new task matches the test ID,
		/// otherwise -1; DeleteDAQTask deletes the engine task only while this equals ID and then
		/// resets it, so a second teardown does not delete it again.
		/// </summary>
		protected long taskID;
		/// <summary>
		/// Recording buffer for the temporary data file; it stays null until the first scan after
		/// Start that yields data, and StopRecord clears it, so Stop treats null as nothing
		/// recorded and falls back to Cancel.
		/// </summary>
		protected IDataProvider fileDataProvider;
		protected bool IsAlarmSetted;
		/// <summary>
		/// Next data number to request from the engine on an incremental scan; set one past the
		/// last number copied.
		/// </summary>
		protected long readDataNo;
		/// <summary>
		/// Next mark index to request from the engine, advanced one past the index the engine
		/// reports.
		/// </summary>
		protected int readMarkIndex;
		/// <summary>
		/// Set when the file provider is first created so the following scan opens the file before
		/// appending; cleared after that attempt whatever its result.
		/// </summary>
		protected bool readyToRecord;
		/// <summary>
		/// Guards the setting, sessions, providers, marks and statuses; scan-thread work and client
		/// calls share it, with every writer taking the writer lock.
		/// </summary>
		protected ReaderWriterLock rwLock;
		private readonly string dataFolder;
		protected DeviceSetting[] devices;
		/// <summary>
		/// Statuses from the most recent device poll, indexed like devices; the field is reassigned
		/// on each poll and compared against the previous list.
		/// </summary>
		private List<DeviceCommStatus> deviceStatuses;
		/// <summary>
		/// One alarm tracker per channel in group then channel order, rebuilt by Start;
		/// UpdateAlarmStatus indexes it by tag number.
		/// </summary>
		private List<ChannelAlarmStatus> channelAlarms;
		protected bool alarmHold;
		/// <summary>
		/// Raised after a Stop that had no database context and had a recording, which is the path
		/// taken when UpdateData stops the test itself.
		/// </summary>
		public EventHandler TestAutoStopped;
		/// <summary>
		/// Measurement-only buffer fed with raw scans while a math configuration is active; null
		/// otherwise.
		/// </summary>
		protected IDataProvider measDataProvider;
		/// <summary>
		/// Output of the math engine holding measured plus computed channels; readers switch to it
		/// when isMathChValid is set, and it is null until the first scan with data builds it.
		/// </summary>
		protected IDataProvider fullDataProvider;
		protected MathEngine mathEngine;
		protected MathCalculation mathCalc;
		/// <summary>
		/// Decided once per Start by CheckMathConfigValid; selects whether GetData, GetDataRange
		/// and GetRawData read fullDataProvider or the engine.
		/// </summary>
		protected bool isMathChValid;
		protected DisplaySetting displaySetting;
		/// <summary>
		/// Scan tick count since construction, not reset between runs; drives the 20-tick device
		/// poll and the file flush cadence.
		/// </summary>
		protected long scanCounter;
		protected ScanThread scanThread;
		/// <summary>
		/// Set by the first of Stop or Cancel to enter teardown so a second call during teardown
		/// returns at once instead of tearing down twice.
		/// </summary>
		protected bool isTestStopping;
		/// <summary>
		/// Upper bound on the file provider's next data number; reaching it makes UpdateData stop
		/// the test as canceled.
		/// </summary>
		protected const int maxDataNum = 1000000000;

		#endregion

		/// <summary>
		/// Devices may be supplied here or later through Setup. The scan thread is configured here
		/// but not started; Start starts it.
		/// </summary>
		public DAQTestBase(DataEngine engine, string dataFolder, DeviceSetting[] devices = null, bool trialMode = false)
		{
			sessions = new Dictionary<Guid, Session>();
			this.engine = engine;
			// -1 marks no task, nothing read yet and no mark read yet for these three fields.
			taskID = -1;
			readDataNo = -1;
			readMarkIndex = -1;
			this.dataFolder = dataFolder;
			this.devices = devices;
			fileDataProvider = null;
			readyToRecord = false;
			rwLock = new ReaderWriterLock();
			Setting = null;
			deviceStatuses = new List<DeviceCommStatus>();
			channelAlarms = new List<ChannelAlarmStatus>();
			alarmHold = false;
			TestAutoStopped = null;
			measDataProvider = null;
			fullDataProvider = null;
			mathEngine = null;
			isMathChValid = false;
			displaySetting = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
			scanCounter = 0;

			// scan every 100ms
			scanThread = new ScanThread();
			scanThread.Interval = new TimeSpan(0, 0, 0, 0, 100);
			// Each tick runs the engine for this test and then copies new data; the skip argument
			// is not used.
			scanThread.OnScan = (time, skip) =>
			{
				engine.Execute(ID);
				UpdateData(scanCounter);
				// Every 20th tick, about every 2 s at the 100 ms interval, device communication is
				// polled; because the counter starts at 0 the first tick polls as well.
				if (scanCounter % 20 == 0)
				{
					UpdateDeviceStatus(scanCounter);
				}
				// Incremented after the work, so UpdateData sees 0 on the first tick and its
				// modulo flush check passes then.
				scanCounter++;
			};
			isTestStopping = false;
			mathCalc = new MathCalculation(false);
		}

		/// <summary>
		/// ITest IF
		/// </summary>
		#region ITest IF

		protected virtual TestSetting Setting { get; set; }

		/// <summary>
		/// Scan ticks between flushes of the data file; StartRecord replaces it with 1, 10 or 50
		/// from the sample interval.
		/// </summary>
		protected int fileWrittenCounterStep = 50;

		/// <summary>
		/// Setup device setting. used when change display setting
		/// </summary>
		/// <param name="devices"></param>
		public void Setup(DeviceSetting[] devices)
		{
			// Replaces the array under the writer lock so mounting, unmounting and device messages
			// see one array at a time.
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				this.devices = devices;
			}
		}

		/// <summary>
		/// Called at the end of Start while the writer lock is still held; the base version
		/// prepares the test's data folder through CreateDataFolder.
		/// </summary>
		public virtual void OnStart(long startCheckNo = -1)
		{
			// setup folder
			CreateDataFolder();
		}

		/// <summary>
		/// Acts only when both PostExecuteFile and PostExecuteParam are set in the application
		/// settings: it saves the test and display settings beside the trend data file and launches
		/// the configured program with a built command line. Every exception is swallowed, so a
		/// failure here does not change Stop's result.
		/// </summary>
		public virtual void OnStop(ConfigdataEntities context)
		{
			try {
				string postExecuteFile = ConfigurationManager.AppSettings["PostExecuteFile"];
				string postExecuteParam = ConfigurationManager.AppSettings["PostExecuteParam"];

				// check external process exists
				if (postExecuteFile != null && postExecuteFile.Length > 0 && postExecuteParam != null && postExecuteParam.Length > 0)
				{
					// A file name not found as given is retried relative to the entry assembly's
					// directory.
					string currentProcPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
					if (!File.Exists(postExecuteFile))
					{
						postExecuteFile = Path.Combine(currentProcPath, postExecuteFile);
					}

					// make PDF creation command parameter
					string dataPath = DataFolder + Setting.MakeRelativeFilePath();
					// The data path on the line before joins DataFolder and the relative path by
					// plain concatenation, so any separator between them has to come from those
					// strings.
					string dataFile = Setting.MakeTrendDataFileName();
					string dataFileWithoutExt = Path.GetFileNameWithoutExtension(dataFile);

					// save test setting
					string dataFilePath = dataPath + dataFile;
					// Path.ChangeExtension adds the missing dot, so this gives the same name.pti
					// form as the .pts name below.
					string testSettingPath = Path.ChangeExtension(dataFilePath, "pti");
					Setting.SaveToBinaryFile(testSettingPath);

					// save display setting
					string displaySettingPath = Path.ChangeExtension(dataFilePath, ".pts");
					displaySetting.Save(displaySettingPath);

					// make PDF creation command
					string pathWithoutExt = dataPath + dataFileWithoutExt;
					// {0} receives the data path without extension and {1} the test name, an
					// underscore and the data file's base name with double quotes removed; for a
					// test "Run A" and file "x.csv", {1} becomes "Run A_x".
					string postExecuteParamFormatted = string.Format(postExecuteParam, pathWithoutExt, StripQuotes(Setting.Name + '_' + dataFileWithoutExt));

					// make argument /DEV=Device ID | Device name,...
					var devArg = "";
					// Builds "ID|Name," per device; for example IDs 3 and 7 named Logger and Amp
					// give "3|Logger,7|Amp,", trailing comma included.
					foreach (DeviceSetting dev in devices)
					{
						devArg += string.Format("{0}|{1},", dev.ID, StripQuotes(dev.Name));
					}

					// add device to command line
					postExecuteParamFormatted += " /DEV=" + devArg;

					// make argument /PATH=root node of current test/root node of current test/../testname e.g."Utility/Util1/util1-2/Test1"
					if (context != null)
					{
						// Both quote kinds are removed from the single-quoted /PATH value so it
						// stays one argument.
						postExecuteParamFormatted += " /PATH='" + StripAllQuotes(TraversalTestNode(context, Setting)) + '\'';
					}
					else
					{
						// Without a caller's context the shared database context is used under its
						// lock, released in finally even when the lookup throws.
						GlobalDBContext.Context.AcquireLock();
						try
						{
							postExecuteParamFormatted += " /PATH='" + StripAllQuotes(TraversalTestNode(GlobalDBContext.Context.DBContext, Setting)) + '\'';
						}
						finally
						{
							GlobalDBContext.Context.ReleaseLock();
						}
					}

					LogWriter.Instance.WriteToLog(Log.EventLogEntryType.Information, string.Format("postExecuteFile:{0}, postExecuteParam:{1}", postExecuteFile, postExecuteParamFormatted));

					// The program is started and not waited on; its exit status is not checked.
					Process.Start(new ProcessStartInfo(postExecuteFile, postExecuteParamFormatted) { CreateNoWindow = false });
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Remove double quotes so a value cannot break out of a quoted command line argument.
		/// </summary>
		private static string StripQuotes(string value)
		{
			return value == null ? value : value.Replace("\"", "");
		}

		/// <summary>
		/// Remove double and single quotes so a value cannot break out of a single quoted command line argument.
		/// </summary>
		private static string StripAllQuotes(string value)
		{
			return value == null ? value : value.Replace("\"", "").Replace("'", "");
		}

		/// <summary>
		/// Walks parent links upward from the given node: each round pushes the current node and
		/// loads its parent through DBNode.GetItem, stopping when the lookup fails or the loaded
		/// parent's type differs from the child's ParentType. The last node pushed, the highest
		/// reached, is dropped and the rest are joined from top to bottom, each followed by '/'.
		/// For a chain A above B above the test C, where A's parent cannot be loaded, the result is
		/// "B/C/".
		/// </summary>
		private string TraversalTestNode(ConfigdataEntities context, Node node)
		{
			string ret = "";
			Stack<Node> nodes = new Stack<Node>();            
			while (node.Type != (int)NodeType.TestFolder || node.Type != (int)NodeType.Root)
			{
				nodes.Push(node);
				
				Node parentNode = new Node();                
				if (DBNode.GetItem(context, node.ParentID, parentNode, 2052L) &&
					node.ParentType==parentNode.Type )
				{
					node = parentNode;
					node.ID = parentNode.RefID;                    
				}
				else
				{
					break;
				}                
			}

			nodes.Pop();
			while (nodes.Count!=0)
			{
				Node newNode = nodes.Pop();
				ret += newNode.Name + '/';
			}		

			return ret;
		}

		/// <summary>
		/// Hook run by Cancel after teardown, outside the lock; empty in the base.
		/// </summary>
		public virtual void OnCancel()
		{
		}

		/// <summary>
		/// Hook run by UpdateData under the writer lock after each appended buffer; empty in the
		/// base.
		/// </summary>
		public virtual void OnDataUpdated()
		{
		}

		/// <summary>
		/// Returns the list from the latest poll under the reader lock; the caller gets the same
		/// list object the field refers to.
		/// </summary>
		public List<DeviceCommStatus> GetDeviceStatus()
		{
			List<DeviceCommStatus> ret;
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				ret = deviceStatuses;
			}
			return ret;
		}

		/// <summary>
		/// With math channels active the range comes from fullDataProvider, and both ends stay -1
		/// until the first scan with data has built it; otherwise the engine answers for this test
		/// ID.
		/// </summary>
		public virtual void GetDataRange(out long startNo, out long endNo)
		{
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				if (isMathChValid)
				{
					startNo = -1;
					endNo = -1;
					if (fullDataProvider != null)
					{
						fullDataProvider.GetDataRange(out startNo, out endNo);
					}
				}
				else
				{
					engine.GetDataRange(ID, out startNo, out endNo);
				}
			}
		}

		/// <summary>
		/// In the math path an endNo of -1 means up to the newest data, and both bounds are
		/// rewritten to what the provider returned; for startNo 10, endNo -1 and NextNo 500 the
		/// request becomes 10..499. A range with endNo below startNo leaves data null.
		/// </summary>
		public virtual void GetData(ref long startNo, ref long endNo, out IDataProvider data)
		{
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				if (isMathChValid)
				{
					data = null;
					if (fullDataProvider != null)
					{
						// specify current dataNo
						if (endNo == -1)
						{
							endNo = fullDataProvider.NextNo - 1;
						}

						// check data number
						if (endNo >= startNo)
						{
							// return full data later
							fullDataProvider.GetData(startNo, endNo, out data);
							if (data != null)
							{
								startNo = data.OriginNo;
								endNo = data.NextNo - 1;
							}
						}
					}
				}
				else
				{
					// cannot return full data now
					data = engine.GetDataProvider(ID, ref startNo, ref endNo, 100);
				}
			}
		}

		/// <summary>
		/// In the math path the caller gets the same provider object the field holds, not a
		/// snapshot.
		/// </summary>
		public void GetData(out IDataProvider data)
		{
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				if (isMathChValid)
				{
					data = fullDataProvider;
				}
				else
				{
					data = engine.GetDataProvider(ID);
				}
			}
		}

		/// <summary>
		/// The math path builds scan bytes from fullDataProvider with a cap argument of 1000;
		/// otherwise the engine fills the buffer. dataBuf stays null while no full provider exists
		/// yet.
		/// </summary>
		public virtual void GetRawData(ref long startNo, ref long endNo, out Byte[] dataBuf)
		{
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				if (isMathChValid)
				{
					dataBuf = null;
					if (fullDataProvider != null)
					{
						dataBuf = DataProviderHelper.MakeScanData(fullDataProvider, ref startNo, ref endNo, 1000);
					}
				}
				else
				{
					// cannot return full data now
					dataBuf = null;
					engine.GetRawData(ID, ref startNo, ref endNo, ref dataBuf);
				}
			}
		}

		/// <summary>
		/// Negative bounds mean the first or last stored mark key, and an end past the last key is
		/// clamped to it. Keys are probed one integer at a time, so the work grows with the width
		/// of the range. For keys 2, 5 and 9 with startNo -1 and endNo 7 the bounds become 2..7 and
		/// marks 2 and 5 are returned. A start past the last key returns an empty list with the
		/// bounds unchanged.
		/// </summary>
		public void GetMarks(ref int startNo, ref int endNo, out List<DataMark> dataMarks)
		{
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				dataMarks = new List<DataMark>();
				int length = displaySetting.dataMarks.Count;
				if (length > 0)
				{
					// The first and last entries of the mark collection are taken as its lowest
					// and highest keys.
					int firstKey = displaySetting.dataMarks.ElementAt(0).Key;
					int lastKey = displaySetting.dataMarks.ElementAt(length - 1).Key;
					if (startNo < 0)
					{
						startNo = firstKey;
					}
					if (endNo < 0)
					{
						endNo = lastKey;
					}
					if (startNo <= lastKey)
					{
						if (endNo > lastKey)
						{
							endNo = lastKey;
						}
						for (int i = startNo; i <= endNo; i++)
						{
							if (displaySetting.dataMarks.ContainsKey(i))
							{
								dataMarks.Add(displaySetting.dataMarks[i]);
							}
						}
					}
				}
				else
				{
					// With no marks both bounds are reported as -1.
					startNo = -1;
					endNo = -1;
					dataMarks = new List<DataMark>();
				}
			}
		}

		/// <summary>
		/// Always reports true; the add happens under the writer lock.
		/// </summary>
		public bool AppendMark(DataMark mark)
		{
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				displaySetting.AddMark(mark);
			}
			return true;
		}

		public void DeleteMarks(long groupMask, long start, long end)
		{
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				displaySetting.DeleteMark(groupMask, start, end);
			}
		}
		
		/// <summary>
		/// Replaces the display layout from the client's bytes, using the same false flag
		/// GetDisplaySetting serializes with.
		/// </summary>
		public void UpdateDisplaySetting(byte[] setting)
		{
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				displaySetting.Parse(setting, false);
			}
		}

		public void GetDisplaySetting(out byte[] setting)
		{
			// The writer lock: the first read may switch the waves on.
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				// If no wave is in use, every wave with a logical channel, and its group, is
				// switched on before the bytes are produced.
				if (!IsDisplaySettingUsed(displaySetting))
				{
					SetDisplaySettingUse(displaySetting, true);
				}

				setting = displaySetting.GetBytes(false);
			}
		}
		
		/// <summary>
		/// Define test ID.
		/// It's "-1" when no test setting is loaded.
		/// </summary>
		public long ID
		{
			// Reads the setting under the reader lock and falls back to -1.
			get
			{
				long testID = -1;
				using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					if (Setting != null)
					{
						testID = Setting.ID;
					}
				}
				return testID;
			}
		}

		/// <summary>
		/// Empty string when no setting is loaded.
		/// </summary>
		public string Name
		{
			get
			{
				string name = "";
				using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					if (Setting != null)
					{
						name = Setting.Name;
					}
				}

				return name;
			}
		}

		/// <summary>
		/// Unknown when no setting is loaded; other bits such as stop-mode flags are returned as
		/// stored.
		/// </summary>
		public TestRunStatus Status
		{
			get
			{
				TestRunStatus status = TestRunStatus.Unknown;
				using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					if (Setting != null)
					{
						status = Setting.Status;
					}
				}
				return status;
			}
		}

		/// <summary>
		/// Define File Full Path.
		/// File folder should not be changed even when test stop.
		/// Should use the path immediately after test start, and return to relative path before save to file
		/// </summary>
		public string DataFolder
		{
			get
			{
				return this.dataFolder;
			}
		}

		/// <summary>
		/// Built without the lock from DataFolder, a temp subfolder and the test ID; for DataFolder
		/// "data" and test 42 it is "data/temp/42.ptf", and "data/temp/DataFile.ptf" without a
		/// setting. Cancel, Reset, StartRecord and StopRecord all use this same name.
		/// </summary>
		public virtual string FileFullPath
		{
			get
			{
				// File path is not a test absolute position. This path is depend on the current application absolute position.
				string realPath = DataFolder + "/temp/";
				if (Setting != null)
				{
					realPath += Setting.ID.ToString();
				}
				else
				{
					realPath += "DataFile";
				}
				realPath += ".ptf";

				return realPath;
			}
		}

		/// <summary>
		/// Last alarm-hold flag read by UpdateData, which refreshes it only when alarms are
		/// configured.
		/// </summary>
		public virtual bool AlarmHold
		{
			get
			{
				bool alarmHoldState;
				using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					alarmHoldState = alarmHold;
				}
				return alarmHoldState;
			}
		}

		/// <summary>
		/// Open test.
		/// </summary>
		public virtual ErrorCode Open(Session session, ConfigdataEntities context, long testID, out TestSetting testSetting)
		{
			// A session already registered gets AlreadyOpen. The setting is loaded from the
			// database only when none is held, so later opens reuse it whatever testID they pass.
			// The session is recorded only on success, and callers receive a clone rather than the
			// live setting.
			ErrorCode error = ErrorCode.None;
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				testSetting = null;

				//check session
				if (sessions.ContainsKey(session.ID))
				{
					error = ErrorCode.AlreadyOpen;
				}

				//Setup setting info (load from DB).
				if (error == ErrorCode.None)
				{
					// load from DB if not loaded.
					if (Setting == null)
					{
						error = LoadSetting(context, testID);
					}

					// copy to return value
					if (error == ErrorCode.None && Setting != null)
					{
						testSetting = Setting.CloneTest();
						sessions.Add(session.ID, session);
					}
				}
			}
			return error;
		}
		/// <summary>
		/// Close test.
		/// </summary>
		public virtual ErrorCode Close(Guid sessionID)
		{
			// An unknown session gives NotOpen; closing the last session does not stop a running
			// test.
			ErrorCode error = ErrorCode.None;

			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				//check session
				if (!sessions.ContainsKey(sessionID))
				{
					error = ErrorCode.NotOpen;
				}

				// remove the mapping
				if (error == ErrorCode.None)
				{
					sessions.Remove(sessionID);
				}
			}
			return error;
		}
		/// <summary>
		/// Update setting.
		/// </summary>
		public virtual ErrorCode UpdateSetting(Session session, ConfigdataEntities context, TestSetting ts)
		{
			// The in-memory setting is replaced before the database write, so after DatabaseError
			// it still holds the new setting. The display's alarm flag follows the new setting.
			ErrorCode error = ErrorCode.None;
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				Setting = ts;
				if (displaySetting != null)
				{
					displaySetting.showAlarm = Setting.IsAlarmSetted();
				}
				if (!DBTest.Update(context, ts))
				{
					error = ErrorCode.DatabaseError;
				}
			}
			return error;
		}
		/// <summary>
		/// Do the test cancel check.
		/// </summary>
		public bool IsUnused()
		{
			bool ret;
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				// Unused means no open sessions and a base run mode other than RUNNING, so a
				// running test with no viewers is kept.
				ret = (sessions.Count <= 0 && ((int)Status & (int)TestRunStatus.MASK_BASEMODE) != (int)TestRunStatus.RUNNING);
			} 
			return ret;
		}
		/// <summary>
		/// Start test.
		/// </summary>
		public virtual ErrorCode Start(ConfigdataEntities context)
		{
			// Does nothing and returns None unless a setting is loaded and its status counts as
			// created. A task ID of -1 from CreateDAQTask gives RunningTestCountToMax; a task ID
			// other than the test ID, or an engine that refuses to start, gives CannotStartRecord.
			// Any failure calls DeleteDAQTask, which unmounts the devices.
			ErrorCode error = ErrorCode.None;
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				// Start test with test setting.
				if (Setting != null && TestRunnerStatusHelper.IsTestCreated(Status))
				{
					bool ret = false;

					// Create DAQDataProvider
					LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("Start to test."));
					long newTaskID = CreateDAQTask();
					if (newTaskID == -1)
					{
						error = ErrorCode.RunningTestCountToMax;
						LogWriter.Instance.WriteToLog(EventLogEntryType.Information, string.Format("Failed to test because reach max test number."));
					}
					else
					{
						// Enable DAQDataProvider.
						if (newTaskID == ID)
						{
							// taskID is stored before engine.Start so a later DeleteDAQTask
							// removes this task.
							taskID = newTaskID;
							ret = engine.Start(ID);
						}
						error = ret ? ErrorCode.None : ErrorCode.CannotStartRecord;
					}

					// The math check comes before the scan thread so the first scan already knows
					// whether to build the math providers, and the status is set to RUNNING before
					// the thread starts because UpdateData only works while running.
					if (error == ErrorCode.None)
					{
						// update test run status
						CheckMathConfigValid();

						// update test run status
						SetTestStatus(context, TestRunStatus.RUNNING);

						// create Channel alarm status list
						CreateChannelAlarmStatusList();

						// reset marks
						displaySetting.ResetMarks();

						// Cached once per run so each scan reads a flag instead of checking the
						// setting again.
						IsAlarmSetted = Setting.IsAlarmSetted();
						
						// Start thread
						scanThread.Start();
						// In the base class this clears the files in the test's data folder, or
						// creates it, once the test is running.
						OnStart();
					}
					else
					{
						DeleteDAQTask();
					}
				}
			}

			return error;
		}
		/// <summary>
		/// Stop test.
		/// You can Stop either finished, or canceled.
		/// </summary>
		public virtual ErrorCode Stop(ConfigdataEntities context, TestRunStatus status = TestRunStatus.FINISHED)
		{
			// STOP background thread
			ErrorCode error = ErrorCode.None;
			
			// check test status
			if (TestRunnerStatusHelper.IsTestRunning(Status))
			{
				// check child process file exists
				if (fileDataProvider != null)
				{
					// The writer lock is held only to claim teardown and is released before the
					// scan thread is stopped, since each scan takes the same writer lock. The
					// thread stop gets false when no context is given, which is the path where
					// UpdateData stops the test from inside a scan.
					using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
					{
						if (isTestStopping)
						{
							return error;
						}
						isTestStopping = true;
					}

					// terminate scan thread directly when http return.
					scanThread.Stop(context != null);

					// This will call data read so need double buffering or read data before DAQDataProvider.Stop().
					DeleteDAQTask();

					// By here the devices are unmounted and the engine task deleted; under the
					// lock the recording is closed, the math providers dropped, the engine stopped
					// and the new status written, in that order.
					using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
					{
						// write file
						if (TestRunnerStatusHelper.IsTestFinished(status))
						{
							// Only a finished status moves the recording into the data folder, and
							// the file-created message is posted only when StopRecord reports
							// success.
							if( StopRecord(true) )
							{
								MessageManager.Manager.AppendMessage(ID, InstantMessageCode.IMDataFileCreated, Name);
							}
						}
						else
						{
							// Other statuses close the temporary file in place without moving or
							// deleting it.
							StopRecord(false);
						}

						StopMathEngine();

						//NOTE:Data maybe transfered after you stop monitoring.
						engine.Stop(ID);

						if (context != null)
						{
							SetTestStatus(context, status);
						}
						else
						{
							GlobalDBContext.Context.AcquireLock();
							try
							{
								SetTestStatus(GlobalDBContext.Context.DBContext, status);
							}
							finally
							{
								GlobalDBContext.Context.ReleaseLock();
							}
						}

						isTestStopping = false;
					}

					// notify auto stop
					if (context == null && TestAutoStopped != null)
					{
						// Subscribers learn of a stop the test made by itself; a call that passed
						// a context raises nothing here.
						TestAutoStopped(this, null);
					}
				}
				else
				{
					// With no recording yet the stop becomes a cancel, which deletes the temporary
					// file and resets the status to CREATED even when FINISHED was requested.
					error = Cancel(context);
				}

				// check stop event
				if (TestRunnerStatusHelper.IsTestFinished(status) && !TestRunnerStatusHelper.IsTestPausing(status))
				{
					// Runs outside the lock after the status change, for finished states that are
					// not pausing, including the case routed through Cancel.
					OnStop(context);
				}
			}

			return error;
		}
		/// <summary>
		/// Cancel.
		/// </summary>
		public virtual ErrorCode Cancel(ConfigdataEntities context)
		{
			// Same teardown order as Stop, but the recording is always discarded and the status
			// goes back to CREATED with start and end times cleared. A second call while teardown
			// is in progress returns None at once.
			ErrorCode error = ErrorCode.None;

			// check test status
			if (TestRunnerStatusHelper.IsTestRunning(Status))
			{
				using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					if (isTestStopping)
					{
						return error;
					}
					isTestStopping = true;
				}

				// terminate scan thread directly when http return.
				scanThread.Stop(context != null);

				// This will call data read so need double buffering or read data before DAQDataProvider.Stop().
				DeleteDAQTask();

				using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					// delete file
					StopRecord(false);

					StopMathEngine();

					//NOTE:Data maybe transfered after you stop monitoring.
					engine.Stop(ID);
					try
					{
						// A cancel always discards the temp recording file and its mark file. Delete
						// errors are only logged.
						File.Delete(FileFullPath);
						// The mark file path is derived from the temp file name by
						// FileDataProvider.
						File.Delete(FileDataProvider.MarkFilePath(FileFullPath));
					}
					catch (Exception e)
					{
						LogWriter.Instance.WriteToLog(e);
					}

					if (context != null )
					{
						SetTestStatus(context, TestRunStatus.CREATED);
					}
					else
					{
						GlobalDBContext.Context.AcquireLock();
						try
						{
							SetTestStatus(GlobalDBContext.Context.DBContext, TestRunStatus.CREATED);
						}
						finally
						{
							GlobalDBContext.Context.ReleaseLock();
						}
					}
	
					isTestStopping = false;
				}
				// check cancel event
				OnCancel();
			}
			return error;
		}

		/// <summary>
		/// Acts only on finished tests: deletes the temp file if present, then replaces the setting
		/// in memory and writes it to the database. Any other status returns None without changes.
		/// </summary>
		public virtual ErrorCode Reset(ConfigdataEntities context, TestSetting ts)
		{
			ErrorCode error = ErrorCode.None;

			// check test status
			if (TestRunnerStatusHelper.IsTestFinished(Status))
			{
				using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					// delete file
					try
					{
						if (File.Exists(FileFullPath))
						{
							File.Delete(FileFullPath);
						}
					}
					catch (Exception e)
					{
						LogWriter.Instance.WriteToLog(e);
					}

					// update setting with TB_TEST table
					Setting = ts;
					if (!DBTest.Update(context, ts))
					{
						error = ErrorCode.DatabaseError;
					}
				}
			}

			return error;
		}

		/// <summary>
		/// The base class accepts no triggers and always reports no change.
		/// </summary>
		public virtual ErrorCode TriggerTest(ConfigdataEntities context, int triggerType, object param, out bool testChanged)
		{
			testChanged = false;
			return ErrorCode.None;
		}

		public void AckAlarm()
		{
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				// The engine call runs under the writer lock, so it is serialized with scans.
				engine.AckAlarm(ID);
			}
		}

		/// <summary>
		/// Sync test setting.
		/// </summary>
		public TestSetting GetTestSetting()
		{
			// Returns a clone, or null when no setting is loaded, so callers cannot change the
			// live setting.
			TestSetting ts = null;
			using (ReaderLockWrapper rw = new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				if (Setting != null)
				{
					ts = Setting.CloneTest();
				}
			}

			return ts;
		}

		public virtual ErrorCode WriteData(int tagIndex, double value)
		{
			// The engine's outcome is not inspected; this always returns None.
			ErrorCode error = ErrorCode.None;
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				engine.WriteData(ID, tagIndex, value);
			}

			return error;
		}

		public virtual ErrorCode ExecuteOnDevice(int tagIndex, String command, out String recvMessage)
		{
			// The reply starts empty and is filled by the engine call; the returned code is always
			// None.
			recvMessage = "";
			ErrorCode error = ErrorCode.None;
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				engine.ExecuteOnDevice(ID, tagIndex, command, ref recvMessage);
			}

			return error;
		}

		public virtual ErrorCode ExecuteOnDevice(String devName, String command, out String recvMessage)
		{
			recvMessage = "";
			ErrorCode error = ErrorCode.None;
			using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
			{
				engine.ExecuteOnDevice(ID, devName, command, ref recvMessage);
			}

			return error;
		}

		#endregion

		#region member functions

		/// <summary>
		/// Update data.
		/// </summary>
		protected virtual void UpdateData(long counter)
		{
			// Called on every scan tick and works only while the test is running. The first call
			// that finds engine data seeds a new file provider with all of it, building the math
			// engine first when configured, and records nothing else that tick. Later calls read
			// only new raw scans and marks. With math active each new buffer is appended to
			// measDataProvider, the math engine is executed and the buffer is replaced by full
			// scan data from fullDataProvider, so the file gets measured and math channels
			// together.
			if (TestRunnerStatusHelper.IsTestRunning(Status))
			{
				bool ret = true;
				using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					// check data based on current test ID
					if (fileDataProvider == null)
					{
						// get whole data
						long startNo = -1;
						long endNo = -1;
						// -1 for both bounds asks the engine for all data it holds.
						IDataProvider data = engine.GetDataProvider(ID, ref startNo, ref endNo, -1);

						// copy new data to DataProvider
						if (data != null)
						{
							// setup math engine
							SetupMathEngine(data);

							// create file data provider
							if (fullDataProvider != null)
							{
								// The file is seeded from the math output when it exists so its
								// channel layout includes the math channels from the start.
								fileDataProvider = CreateFileDataProvider(fullDataProvider);
							}
							else
							{
								fileDataProvider = CreateFileDataProvider(data);
							}

							// Later scans continue one past the seeded range.
							readDataNo = endNo + 1;
							readyToRecord = true;
						}
					}
					else
					{
						// get next data
						long startNo = readDataNo;
						long endNo = -1;
						Byte[] buffer = null;
						engine.GetRawData(ID, ref startNo, ref endNo, ref buffer);
						// For example, a read starting at 120 that returns up to 129 makes the
						// next scan start at 130.
						readDataNo = endNo + 1;

						if (IsAlarmSetted)
						{
							alarmHold = engine.GetAlarmHold(ID);
						}

						// get data mark
						int markIndex = readMarkIndex;
						int nextMarkIndex = -1;
						List<DataMark> markList = engine.GetMarks(ID, ref markIndex, ref nextMarkIndex);
						// Marks are requested from this index onward on the next scan.
						readMarkIndex = nextMarkIndex + 1;

						// start record
						if (readyToRecord)
						{
							// The file is opened on the tick after the provider was created,
							// before this tick's data and marks are appended, so the header comes
							// before every flush. A failure here cancels the test at the end of
							// the method.
							ret = StartRecord();
							readyToRecord = false;
						}

						// create data
						if (buffer != null)
						{
							// calculate math data
							if (fullDataProvider != null && measDataProvider != null && mathEngine != null)
							{
								// append measurement data
								measDataProvider.AppendData(startNo, buffer);

								// let math engine calculate
								mathEngine.Execute();

								// get full math data for trend data
								buffer = DataProviderHelper.MakeScanData(fullDataProvider, ref startNo, ref endNo, Int32.MaxValue);
							}

							// append data to file data
							AppendFileData(startNo, endNo, buffer);

							// check data event
							OnDataUpdated();
						}

						// append mark to file data
						if (fileDataProvider != null && markList != null && markList.Count > 0)
						{
							foreach (DataMark mark in markList)
							{
								fileDataProvider.AppendMark(mark);
							}
						}

						// write file
						if (fileDataProvider != null && counter % fileWrittenCounterStep == 0 && ret)
						{
							// Flushes only every fileWrittenCounterStep ticks and only when
							// nothing failed earlier in this tick; with a step of 10 the counter
							// values 0, 10 and 20 flush. The write is skipped when nothing new was
							// added.
							FileDataProvider dataProvider = fileDataProvider as FileDataProvider;

							// write new data and marks to file
							if (dataProvider.NewDataOrMarkAdded)
							{
								ret = WriteDataFile();
							}

							// check max data number limit or not
							if (fileDataProvider.NextNo >= maxDataNum)
							{
								// Reaching the data number limit is handled like a failure and
								// ends the test.
								LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, string.Format("Test[{0}] stop automatically because dataProvider reached max data num {1} in DAQTestBase", Setting.Name, dataProvider.NextNo));
								ret = false;
							}
						}
					}
				}

				// check error
				if (!ret)
				{
					// Stop is called after the writer lock is released, since Stop takes that lock
					// itself. A canceled status closes the recording without moving it, and the
					// database change is then announced for this test.
					Stop(null, TestRunStatus.CANCELED);
					NotifyTBTestChanged();
				}
			}
		}

		/// <summary>
		/// Append data to data file.
		/// </summary>
		protected virtual void AppendFileData(long startNo, long endNo, Byte[] buffer)
		{
			// append data to file data
			if (fileDataProvider != null)
			{
				// Appended data also drives the per-channel alarm tracking when alarms are
				// configured.
				fileDataProvider.AppendData(startNo, buffer);
				if (IsAlarmSetted)
				{
					UpdateAlarmStatus(fileDataProvider, startNo, endNo);
				}
			}
		}

		/// <summary>
		/// Start record to child process.
		/// </summary>
		protected virtual bool StartRecord()
		{
			// setup file write counter step
			if (fileDataProvider.Interval < 0.001)
			{
				// The flush step follows the sample interval: below 0.001 every tick, below 0.1
				// every 10 ticks, otherwise every 50; at the 100 ms scan rate an interval of 0.05
				// flushes about once per second.
				fileWrittenCounterStep = 1;		// 100ms interval
			}
			else if (fileDataProvider.Interval < 0.1)
			{
				fileWrittenCounterStep = 10;	// 1s interval
			}
			else
			{
				fileWrittenCounterStep = 50;	// 5s interval
			}

			// open and prepare data file
			bool result = true;
			FileDataProvider writer = fileDataProvider as FileDataProvider;
			string fileName = FileFullPath;

			// delete existed file
			try
			{
				// Any old file is deleted and an empty one created; a failure in either step skips
				// opening the writer and makes the method return false.
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}
			}
			catch (Exception e)
			{
				result = false;
				LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Failed to delete exist file[{0}] in DAQTestBase.StartRecord(). Exception:{1}", fileName, e.Message));
			}

			// create file
			try
			{
				File.Create(fileName).Close();
			}
			catch (Exception e)
			{
				result = false;
				LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Failed to create file[{0}] in DAQTestBase.StartRecord(). Exception:{1}", fileName, e.Message));
			}

			// open writer
			if(result)
			{
				// open file data
				result = writer.OpenWriter(fileName);
				if (result)
				{
					// write header to file
					FileMutexExecutor.MutexExec(Path.GetFileName(fileName), () =>
					{
						// The header is written inside a mutex keyed by the file name without its
						// directory, the same key used for later data writes.
						result = writer.WriteInfo();
					});
					if (!result)
					{
						LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Failed to WriteInfo[{0}] in DAQTestBase.StartRecord().", fileName));
					}
				}
				else
				{
					LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Failed to OpenWriter[{0}] in DAQTestBase.StartRecord().", fileName));
				}
			}

			if (!result)
			{
				LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Failed to start record[{0}] in DAQTestBase.StartRecord().", fileName));
			}

			return result;
		}

		/// <summary>
		/// Stop record to child process.
		/// </summary>
		protected virtual bool StopRecord(bool needFormalize)
		{
			// Flushes data and marks under the file mutex and closes the writer. When formalizing,
			// marks are merged and the temp file is moved to DataFolder plus the relative path and
			// trend file name, tried 3 times 20 ms apart. A failed move is only logged and the
			// method still returns true. Any exception returns false and leaves fileDataProvider
			// set.
			bool result = false;

			// close and fixed data file
			if (fileDataProvider != null)
			{
				try
				{
					FileDataProvider writer = fileDataProvider as FileDataProvider;
					FileMutexExecutor.MutexExec(Path.GetFileName(FileFullPath), () =>
					{
						// write data to file
						writer.WriteData();

						// write mark data to file
						writer.WriteMark();
					});

					// close writer
					writer.CloseWriter();

					// move temp file to data file
					if (needFormalize)
					{
						// 一時ファイルに記録したマークを、CSVにマージ
						writer.MergeMarkFile();
						FileInfo srcFileInfo = new FileInfo(FileFullPath);

						string path = DataFolder + Setting.MakeRelativeFilePath();

						// copy to data folder
						string destFile = path + Setting.MakeTrendDataFileName();
						int i = 0;
						for (; i < 3; i++)
						{
							try
							{
								srcFileInfo.MoveTo(destFile);
								LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Succeed to move data file to DataFolder");
								break;
							}
							catch
							{
								LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Failed to move data file to DataFolder, the file was occupied, retry...");
								Thread.Sleep(20);
							}
						}
						// i reaches 3 only when every attempt threw.
						if (i == 3)
						{
							LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Failed to move data file to DataFolder");
						}
						// at this time, we don't care the result. If failed to move, it means the file has broken
					}

					// Clearing the provider ends recording for this run; Stop and UpdateData read
					// null as not recording.
					fileDataProvider = null;
					result = true;
				}
				catch (Exception e)
				{
					LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Failed to stop record. Path:{0}, Exception:{1}", FileFullPath, e.Message));
				}
			}

			return result;
		}

		/// <summary>
		/// Update data file.
		/// </summary>
		protected virtual bool WriteDataFile()
		{
			// Marks are written only after the data write succeeded. A false result, including
			// after an exception, makes UpdateData stop the test.
			bool result = false;
			if (fileDataProvider != null)
			{
				FileDataProvider writer = fileDataProvider as FileDataProvider;
				string fileName = FileFullPath;
				try
				{
					FileMutexExecutor.MutexExec(Path.GetFileName(fileName), () =>
					{
						// write data to file
						result = writer.WriteData();

						// write mark data to file
						if (result)
						{
							result = writer.WriteMark();
						}
					});
				}
				catch (Exception e)
				{
					LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error occured when trying to write data to file: " + e.ToString());
				}
			}

			return result;
		}

		/// <summary>
		/// Update device status.
		/// </summary>
		protected virtual void UpdateDeviceStatus(long counter)
		{
			// check running stat
			if (((int)Status & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.RUNNING)
			{
				// Compares each device's status with the previous poll by index, over the shorter
				// of the two lists. A move from OK or UNKNOWN to NG or FAILED posts a
				// communication error and a move from NG or FAILED back to OK posts a recovery,
				// naming the device at the same index in devices. The first poll compares against
				// an empty list and posts nothing.
				using (WriterLockWrapper rw = new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
				{
					// get last status
					List<DeviceCommStatus> lastStatuses = deviceStatuses;

					// get new status
					deviceStatuses = engine.GetDeviceStatus(ID);

					// check changing status
					for (int i = 0; i < lastStatuses.Count && i < deviceStatuses.Count; ++i)
					{
						if ((lastStatuses[i] == DeviceCommStatus.OK || lastStatuses[i] == DeviceCommStatus.UNKNOWN) && (deviceStatuses[i] == DeviceCommStatus.NG || deviceStatuses[i] == DeviceCommStatus.FAILED))
						{
							MessageManager.Manager.AppendMessage(ID, InstantMessageCode.IMDeviceCommError, Name, devices[i].Name);
						}
						else if ((lastStatuses[i] == DeviceCommStatus.NG || lastStatuses[i] == DeviceCommStatus.FAILED) && deviceStatuses[i] == DeviceCommStatus.OK)
						{
							MessageManager.Manager.AppendMessage(ID, InstantMessageCode.IMDeviceCommRecovery, Name, devices[i].Name);
						}
					}
				}
			}
		}

		/// <summary>
		/// Update alarm to file data.
		/// </summary>
		protected virtual void UpdateAlarmStatus(IDataProvider data, long startNo, long endNo)
		{
			// Feeds each channel tracker the status word of every data number in the inclusive
			// range; tags beyond the tracker count are skipped. For numbers 10 to 12 with 4 tags
			// and 3 trackers that is 9 updates.
			if (data != null)
			{
				for (long dataNo = startNo; dataNo <= endNo; ++dataNo)
				{
					for (int tag = 0; tag < data.TagNum && tag < channelAlarms.Count; ++tag)
					{
						double value = 0;
						UInt16 status = 0;
						data.GetData(tag, dataNo, out value, out status);
						channelAlarms[tag].UpdateData(status);
					}
				}
			}
		}

		/// <summary>
		/// Create file data provider.
		/// </summary>
		protected virtual IDataProvider CreateFileDataProvider(IDataProvider data)
		{
			// Each call makes a fresh provider with new start and file GUIDs, the test name as
			// header text and the display setting attached, then copies in all of the given data.
			// Its capacity comes from the interval through CalcMaxDataNum.
			FileDataProvider provider;
			long startNo = data.OriginNo;
			DateTime startTime = data.OriginTime;
			List<TagInfo> tags = data.Tags;
			int dataCapacity = DataProviderHelper.CalcMaxDataNum(data.Interval, 10);
			provider = new FileDataProvider(tags, startNo, startTime, data.Interval, dataCapacity, true, false, true, displaySetting);
			provider.StartGuid = Guid.NewGuid();	// Generate start guid for file data
			provider.FileGuid = Guid.NewGuid();	// Generate new guid every time make file data
			provider.FileHeaderStr = Setting.Name;
			provider.AppendData(data);

			return provider;
		}

		/// <summary>
		/// Create DAQDataProvider for current test.
		/// </summary>
		protected virtual long CreateDAQTask()
		{
			// Mount devices
			foreach (DeviceSetting device in devices)
			{
				// Every device is mounted before the task is created; the task receives a copy of
				// the setting limited to channels on these devices.
				engine.MountDevice(device);
			}

			// Create task
			TestSetting testSetting = FilterGA10Channels(Setting, devices);
			return engine.CreateTask(TaskType.DAQTask, testSetting, devices);
		}

		/// <summary>
		/// Delete DAQDataProvider for current test.
		/// </summary>
		protected virtual void DeleteDAQTask()
		{
			// Unmount devices
			if (devices != null)
			{
				// devices may be null here, in which case nothing is unmounted.
				foreach (DeviceSetting device in devices)
				{
					engine.UnmountDevice(device);
				}
			}

			// Delete DAQTask to prevent access DAQDataProvider later.
			if (taskID == ID)
			{
				engine.DeleteTask(ID);
				// Reset so the task is deleted once per run.
				taskID = -1;
			}
		}

		/// <summary>
		/// Create data folder.
		/// </summary>
		protected void CreateDataFolder()
		{
			// Nothing happens when DataFolder is empty. An existing folder has its files deleted,
			// not its subfolders; errors are only logged, so Start goes on even if the folder
			// could not be prepared.
			try
			{
				// if data folder setting is not empty, create a real folder
				if (DataFolder.Length > 0)
				{
					// make child folder path name
					string realPath = DataFolder + Setting.MakeRelativeFilePath();


					if (!Directory.Exists(realPath))
					{
						Directory.CreateDirectory(realPath);
					}
					else
					{
						// delete all files inside directory
						foreach (string file in Directory.GetFiles(realPath))
						{
							File.Delete(file);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogWriter.Instance.WriteToLog(e);
			}
		}

		/// <summary>
		/// Load setting info from DB.
		/// </summary>
		private ErrorCode LoadSetting(ConfigdataEntities context, long testID)
		{
			// A setting counts as found only if the lookup succeeds, returns an object and its ID
			// is positive; otherwise the result is NotExist and Setting stays as it was.
			ErrorCode error = ErrorCode.None;

			// Set Running status for checking TB port.
			TestSetting tempTestSetting;
			if (DBTest.GetItem(context, testID, out tempTestSetting) && tempTestSetting != null && tempTestSetting.ID > 0)
			{
				Setting = tempTestSetting;
			}
			else
			{
				error = ErrorCode.NotExist;
			}

			return error;
		}

		/// <summary>
		/// Set test status.
		/// </summary>
		protected void SetTestStatus(ConfigdataEntities context, TestRunStatus newStatus)
		{
			// Writes only recognized transitions, each updating the setting and the database
			// through UpdateTestStatus. CREATED to RUNNING stamps a new start time and clears the
			// end. RUNNING to FINISHED or CANCELED stamps the end time and keeps STOP_COND_MATCHED
			// when it was set; for example RUNNING with that flag to FINISHED stores FINISHED with
			// the flag. Any move to CREATED clears both times. Other pairs, such as CREATED to
			// FINISHED, write nothing.
			if (Setting != null)
			{
				TestRunStatus prevStatus = Setting.Status;

				// crated→running
				if (((int)prevStatus & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.CREATED &&
					((int)newStatus & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.RUNNING)
				{
					// update db with new start time. end time must initialize to zero.
					UpdateTestStatus(context, newStatus, DateTime.Now, DateTime.MinValue);
				}

				// running→canceled or finished
				if (((int)prevStatus & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.RUNNING)
				{
					// canceled or finished
					if ((((int)newStatus & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.FINISHED) ||
						(((int)newStatus & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.CANCELED))
					{


						// stop condition matched
						if (((int)prevStatus & (int)TestRunStatus.MASK_STOPMODE) == (int)TestRunStatus.STOP_COND_MATCHED)
						{
							// keep stop condition bit
							UpdateTestStatus(context, newStatus | TestRunStatus.STOP_COND_MATCHED, Setting.StartTime, DateTime.Now);
						}
						// running→stopped (auto stop or user operation)
						else
						{
							// update now, no need to keep stop condition bit.
							UpdateTestStatus(context, newStatus, Setting.StartTime, DateTime.Now);
						}
					}
				}

				// finished or canceled or stopped→created
				if (((int)newStatus & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.CREATED)
				{
					// update db with totally reset time and pausing bit
					UpdateTestStatus(context, newStatus, DateTime.MinValue, DateTime.MinValue);
				}
				// A paused test resuming keeps its original start time and clears the end time.
				if (((int)prevStatus & (int)TestRunStatus.MASK_STOPMODE) == (int)TestRunStatus.PAUSING &&
					((int)newStatus & (int)TestRunStatus.MASK_BASEMODE) == (int)TestRunStatus.RUNNING)
				{
					// update db with new start time. end time must clear
					UpdateTestStatus(context, newStatus, Setting.StartTime, DateTime.MinValue);
				}
			}
		}

		/// <summary>
		/// Records the match time as text in Ext03 and the matching database column, adds
		/// START_COND_MATCHED to the status and rewrites the status keeping the start time with the
		/// end cleared.
		/// </summary>
		protected void SetStartConditionMatched(ConfigdataEntities context, DateTime conditionMatchedTime)
		{
			if (Setting != null)
			{
				Setting.Ext03 = conditionMatchedTime.ToString();
				Setting.Status |= TestRunStatus.START_COND_MATCHED;
				DBTest.UpdateTestExtInfo(context, ID, "", "", conditionMatchedTime.ToString(), "", "");
				DBTest.UpdateTestStatus(context, ID, Setting.Status, Setting.StartTime, DateTime.MinValue);
			}
		}

		/// <summary>
		/// Same as the start variant but stores the time in Ext02 and adds STOP_COND_MATCHED;
		/// SetTestStatus keeps this flag when the run ends.
		/// </summary>
		protected void SetStopConditionMatched(ConfigdataEntities context, DateTime conditionMatchedTime)
		{
			if (Setting != null)
			{
				Setting.Ext02 = conditionMatchedTime.ToString();
				Setting.Status |= TestRunStatus.STOP_COND_MATCHED;
				DBTest.UpdateTestExtInfo(context, ID, "", conditionMatchedTime.ToString(), "", "", "");
				DBTest.UpdateTestStatus(context, ID, Setting.Status, Setting.StartTime, DateTime.MinValue);
			}
		}

		/// <summary>
		/// Memory is updated before the database, and the database result is not checked.
		/// </summary>
		private void UpdateTestStatus(ConfigdataEntities context, TestRunStatus status, DateTime start, DateTime end)
		{
			if (Setting != null)
			{
				Setting.StartTime = start;
				Setting.EndTime = end;
				Setting.Status = status;
				DBTest.UpdateTestStatus(context, ID, status, start, end);
			}
		}

		protected void CreateChannelAlarmStatusList()
		{
			// Rebuilt from scratch so the tracker order matches the current group and channel
			// order, which is the tag order UpdateAlarmStatus assumes.
			channelAlarms.Clear();
			if (Setting != null && Setting.Groups != null)
			{
				foreach (var group in Setting.Groups)
				{
					if (group.Channels != null)
					{
						foreach (var ch in group.Channels)
						{
							channelAlarms.Add(new ChannelAlarmStatus(ID, Name, ch));
						}
					}
				}
			}
		}

		// DAQTaskSettingはそのうちグループ構成で生成予定だが、暫定処置としてGA10でサポートしているチャンネルのみから構成された
		// TestSettingを生成し、それを使ってDAQTaskSettingを生成する
		private static TestSetting FilterGA10Channels(TestSetting s, DeviceSetting[] devices)
		{
			// Works on a clone so the held setting keeps every channel. Channels are collected
			// first and removed after each group's scan, since removing during the indexed loop
			// would skip entries. With devices 1 and 2 and a group on devices 1, 3 and 2, the
			// device 3 channel is dropped.
			TestSetting filtered = s.CloneTest();

			// すべてのチャンネルに対して探査。devicesのいずれかにそのチャンネルがある？
			for (int i = 0; i < filtered.Groups.Count; i++)
			{
				TestGroupSetting g = filtered.Groups[i];
				List<TestChannelSetting> excluded = new List<TestChannelSetting>();
				for (int j = 0; j < g.Channels.Count; j++)
				{
					TestChannelSetting ch = g.Channels[j];
					if (devices.Where(d => d.ID == ch.DevID).FirstOrDefault() == null)
					{
						// ない場合、ここで除外リストに放り込み
						excluded.Add(ch);
					}
				}
				foreach (TestChannelSetting ch in excluded)
				{
					g.Channels.Remove(ch);
				}
			}

			return filtered;
		}


		/// <summary>
		/// Builds the math pipeline only when the config has math tags: a memory provider for the
		/// measured tags from the engine, a math engine whose output becomes fullDataProvider, then
		/// the seed data and a first calculation. Capacity is derived from the interval with a
		/// factor of 30.
		/// </summary>
		protected void SetupMathEngine(IDataProvider measData)
		{
			// プロジェクトにMath Config あり
			MathConfig math = GetTestMathConfig();
			if (math != null && math.TagList.Count > 0)
			{
				long startNo = measData.OriginNo;
				DateTime startTime = measData.OriginTime;
				List<TagInfo> tags = null;
				engine.GetTags(ID, ref tags);
				int dataCapacity = DataProviderHelper.CalcMaxDataNum(measData.Interval, 30);
				measDataProvider = new MemDataProvider(tags, startNo, startTime, measData.Interval, dataCapacity, true, false);

				mathEngine = new MathEngine();
				fullDataProvider = mathEngine.Setup(measDataProvider, math, mathCalc, dataCapacity, null);
				mathEngine.StartMath(true);

				// append measurement data to temp data provider
				measDataProvider.AppendData(measData);

				// AFTER AppendData, Execute all math calc!!!
				mathEngine.Execute();
			}
		}

		/// <summary>
		/// Propertyのmath configをロードして、チャンネル番号をふる
		/// </summary>
		/// <returns></returns>
		protected MathConfig GetTestMathConfig()
		{
			// An empty Ext01 yields an empty config rather than null; a parse failure yields null.
			// Math tags are numbered after the measured channels, so with 8 measured channels two
			// math tags get 8 and 9.
			MathConfig mc = new MathConfig();
			string setting = "";

			if (Setting != null)
			{
				setting = Setting.Ext01;
			}
			if (setting != null && setting.Length > 0)
			{
				if (!mc.LoadMathSetting(setting))
				{
					mc = null;
				}
			}
			if (mc != null && mc.TagList != null)
			{
				int chNum = GetMeasChNum();
				foreach (TagConfig tag in mc.TagList)
				{
					tag.tagInfo.index = (short)chNum;
					tag.tagInfo.channelInfo.no = chNum;
					chNum++;
				}
			}

			return mc;
		}

		protected virtual int GetMeasChNum()
		{
			// Total channels over all groups, which is the index where math tags begin.
			int chNum = 0;
			for (int i = 0; i < Setting.Groups.Count; i++)
			{
				chNum += Setting.Groups[i].Channels.Count;
			}
			return chNum;
		}

		private void StopMathEngine()
		{
			// destroy
			measDataProvider = null;
			fullDataProvider = null;
			mathEngine = null;
		}

		protected virtual void CheckMathConfigValid()
		{
			MathConfig mc = GetTestMathConfig();
			// Valid only with at least one math tag; a null config counts as invalid.
			isMathChValid = (mc != null && mc.TagList.Count > 0);
		}


		// TestSettingを元に、リアルタイム画面用のDisplaySettingを生成。
		protected virtual void ConstructDisplaySetting()
		{
			// グループの構築
			for (int i = 0; i < displaySetting.groups.Length; i++)
			{
				// Builds a default live display from the setting: every group is first disabled
				// and marks reset, then each test group with channels fills the next display
				// group, its waves taking the channel's min and max as scale and as the first two
				// trip lines, with the remaining slots turned off. Math tags are appended after
				// the last filled group, and two application settings can switch on automatic X
				// scaling and a shared Y axis.
				displaySetting.groups[i].use = false;
			}

			// マークをリセット
			displaySetting.ResetMarks();

			displaySetting.labelMode = LabelMode.fixedRevI;
			displaySetting.showAlarm = Setting.IsAlarmSetted();

			int disGroup = 0;
			int disChannel = 0;
			int lastDisCount = 0;

			for (int i = 0; i < Setting.Groups.Count; i++)
			{
				if (Setting.Groups[i] == null || Setting.Groups[i].Channels == null || Setting.Groups[i].Channels.Count <= 0)
				{
					// Empty groups are skipped without using a display group, so display groups
					// stay packed.
					continue;
				}

				GroupSetting dg = displaySetting.groups[disGroup++];

				dg.use = true;
				dg.groupName = Setting.Groups[i].Name;
				dg.zoneMode = 1;
				dg.dataPerLine = 1;
				dg.cursorA = -1;
				dg.cursorB = -1;
				dg.viewStartDataNo = 0;
				int dc = 0;
				lastDisCount = Setting.Groups[i].Channels.Count;

				for (int j = 0; j < Setting.Groups[i].Channels.Count; j++)
				{
					// The direct channel is used when present, otherwise the channel behind the
					// terminal.
					DeviceChannelSetting pSetting = null;
					if (Setting.Groups[i].Channels[j].Channel != null)
					{
						// direct connect
						pSetting = Setting.Groups[i].Channels[j].Channel;
					}
					else
					{
						// impedance
						pSetting = Setting.Groups[i].Channels[j].Terminal.Channel;
					}

					WaveSetting dw = dg.waves[dc++];
					// Logical channel numbers run across groups, so groups of 3 and 2 channels get
					// 0 to 2 and 3 to 4.
					dw.logicalChNo = disChannel++;
					dw.use = true;
					dw.scaleMin = pSetting.Channel.min;
					dw.scaleMax = pSetting.Channel.max;
					dw.zoneMin = 0.0;
					dw.zoneMax = 100.0;
					dw.format = DigitFormat.digit_auto;
					dw.meterType = MeterType.LINE;
					dw.color = GroupSetting.GetColor(j);
					dw.yAxis.no = (short)j;
					dw.yAxis.type = AxisType.auto;
					dw.yAxis.titleMode = TitleMode.@fixed;
					dw.yAxis.title = "";
					dw.yAxis.tripUse[0] = true;
					dw.yAxis.tripValue[0] = pSetting.Channel.max;
					dw.yAxis.tripColor[0] = GroupSetting.GetColor(0);
					dw.yAxis.tripUse[1] = true;
					dw.yAxis.tripValue[1] = pSetting.Channel.min;
					dw.yAxis.tripColor[1] = GroupSetting.GetColor(1);
					dw.yAxis.tripUse[2] = false;
					dw.yAxis.tripValue[2] = pSetting.Channel.max;
					dw.yAxis.tripColor[2] = GroupSetting.GetColor(2);
					dw.yAxis.tripUse[3] = false;
					dw.yAxis.tripValue[3] = pSetting.Channel.min;
					dw.yAxis.tripColor[3] = GroupSetting.GetColor(3);
					dw.yAxis.frontChNo = -1;
					dw.yAxis.gridUse = false;
					dw.yAxis.gridValue = 1.0;
				}
				
				for (int j = Setting.Groups[i].Channels.Count; j < DataHelper.NUM_WavePerGroup; j++)
				{
					WaveSetting dw = dg.waves[dc++];
					// -1 marks an empty slot, which IsDisplaySettingUsed and SetDisplaySettingUse
					// skip.
					dw.logicalChNo = -1;
					dw.use = false;
				}
			}

			// MathをGroupに加える
			MathConfig math = GetTestMathConfig();
			if (math != null && math.TagList != null && math.TagList.Count > 0 && Setting.Groups.Count > 0)
			{
				// Math waves continue in the last filled display group after its channels (the
				// first group when none is filled). They move to the next group each time
				// NUM_WavePerGroup waves are reached.
				disGroup = System.Math.Max(disGroup - 1, 0);
				disChannel = 1073741825;
				// Math waves start at the slot after the last group's channels. If that group held
				// one less than NUM_WavePerGroup channels and there are 3 math tags, the first
				// fills its last slot and the other two take slots 0 and 1 of the next display
				// group.
				int disCount = lastDisCount;
				for (int i = 0; i < math.TagList.Count; ++i)
				{
					if (disCount >= DataHelper.NUM_WavePerGroup)
					{
						// next Display group
						disCount = 0;
						disGroup++;
					}


					WaveSetting dw = displaySetting.groups[disGroup].waves[disCount];
					dw.logicalChNo = disChannel++;
					dw.use = true;
					dw.scaleMin = math.TagList[i].tagInfo.channelInfo.min;
					dw.scaleMax = math.TagList[i].tagInfo.channelInfo.max;
					dw.zoneMin = 0.0;
					dw.zoneMax = 100.0;
					dw.format = DigitFormat.digit_auto;
					dw.meterType = MeterType.LINE;
					dw.color = GroupSetting.GetColor(i);
					// The Y axis number is the slot index inside the display group.
					dw.yAxis.no = (short)disCount;
					dw.yAxis.type = AxisType.auto;
					dw.yAxis.titleMode = TitleMode.@fixed;
					dw.yAxis.title = "";
					dw.yAxis.tripUse[0] = true;
					dw.yAxis.tripValue[0] = math.TagList[i].tagInfo.channelInfo.max;
					dw.yAxis.tripColor[0] = GroupSetting.GetColor(0);
					dw.yAxis.tripUse[1] = true;
					dw.yAxis.tripValue[1] = math.TagList[i].tagInfo.channelInfo.min;
					dw.yAxis.tripColor[1] = GroupSetting.GetColor(1);
					dw.yAxis.tripUse[2] = false;
					dw.yAxis.tripValue[2] = math.TagList[i].tagInfo.channelInfo.max;
					dw.yAxis.tripColor[2] = GroupSetting.GetColor(2);
					dw.yAxis.tripUse[3] = false;
					dw.yAxis.tripValue[3] = math.TagList[i].tagInfo.channelInfo.min;
					dw.yAxis.tripColor[3] = GroupSetting.GetColor(3);
					dw.yAxis.frontChNo = -1;
					dw.yAxis.gridUse = false;
					dw.yAxis.gridValue = 1.0;
					disCount++;

				}
			}

			// X軸自動調整設定
			bool autoX = false;
			int tempInt = 0;
			// Only a value that parses as 1 enables auto X; a missing or non-numeric setting
			// leaves it off.
			if (int.TryParse(ConfigurationManager.AppSettings["RealtimeTrendAutoScaleX"], out tempInt))
			{
				autoX = (tempInt == 1);
			}
			displaySetting.autoX = autoX;
			if (autoX)
			{
				for (int i = 0; i < displaySetting.groups.Length; i++)
				{
					// Auto X gives every group, used or not, the same negative per-line value.
					displaySetting.groups[i].dataPerLine = -100;
				}
			}


			// Y軸温度共通化
			if (ConfigurationManager.AppSettings["RealtimeTrendShareY"] == "1")
			{
				// When RealtimeTrendShareY is exactly "1", each non-empty group's used waves share
				// the Y axis of its first temperature channel, or of its first other channel when
				// it has none, with a fixed 0 to 40 scale. For units V, °C and °C the shared axis
				// is 1.
				disGroup = 0;
				for (int i = 0; i < Setting.Groups.Count; i++)
				{
					if (Setting.Groups[i] == null || Setting.Groups[i].Channels == null || Setting.Groups[i].Channels.Count <= 0)
					{
						continue;
					}

					int tempIndex = -1;
					int voltIndex = -1;
					for (int j = 0; j < Setting.Groups[i].Channels.Count; ++j)
					{
						DeviceChannelSetting pSetting = null;
						if (Setting.Groups[i].Channels[j].Channel != null)
						{
							// direct connect
							pSetting = Setting.Groups[i].Channels[j].Channel;
						}
						else
						{
							// impedance
							pSetting = Setting.Groups[i].Channels[j].Terminal.Channel;
						}

						if (IsTemperatureChannel(pSetting.Channel.unit))
						{
							if (tempIndex < 0)
							{
								tempIndex = j;
							}
						}
						else
						{
							if (voltIndex < 0)
							{
								voltIndex = j;
							}
						}
					}

					// Display groups are counted the same way as in the first pass, so indexes
					// line up with the groups filled there.
					GroupSetting dg = displaySetting.groups[disGroup++];

					if (tempIndex < 0)
					{
						tempIndex = voltIndex;
					}

					for (int j = 0; j < dg.waves.Length; ++j)
					{
						if (dg.waves[j].use)
						{
							dg.waves[j].yAxis.no = (short)tempIndex;
							dg.waves[j].scaleMin = 0;
							dg.waves[j].scaleMax = 40;
						}
					}

					// Set inside the loop, so auto Y is turned on only when at least one non-empty
					// group exists.
					displaySetting.autoY = true;

					// The shared axis gets a single space as its title.
					dg.waves[tempIndex].yAxis.title = " ";
				}
			}
		}

		/// <summary>
		/// コンフィギュレーションの設定に応じて、表示settingをロードする
		/// </summary>
		protected virtual bool LoadDisplaySetting()
		{
			// Loads only when Ext05 is non-empty and a .pts file exists beside the trend data file
			// path; otherwise returns false.
			bool ret = false;
			if (Setting.Ext05?.Length>0)
			{
				string testSettingFileName = Path.ChangeExtension(DataFolder + Setting.MakeTrendDataFilePath(), ".pts");
				if (File.Exists(testSettingFileName))
				{
					ret = displaySetting.Load(testSettingFileName);
				}
			}
			return ret;
		}

		/// <summary>
		/// コンフィギュレーションの設定に応じて、表示settingをセーブする。
		/// </summary>
		protected virtual bool SaveDisplaySetting()
		{
			// Saves only when Ext05 is non-empty and the target directory exists.
			bool ret = false;
			if (Setting.Ext05?.Length > 0)
			{
				string testSettingFileName = Path.ChangeExtension(DataFolder + Setting.MakeTrendDataFilePath(), ".pts");
				if (Directory.Exists(Path.GetDirectoryName(testSettingFileName)))
				{
					ret = displaySetting.Save(testSettingFileName);
				}
			}
			return ret;
		}


		/// <summary>
		/// 温度チャンネルかどうかを単位をもとに判別（Global Configuration法が出たらそちらを用いるようにする）
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		public static bool IsTemperatureChannel( string unit )
		{
			// Exact, case-sensitive match on four unit spellings; "degC" or "c" do not count.
			return (unit == "°C" || unit == "C" || unit == "℃" || unit == "K");
		}

		/// <summary>
		/// テストセットのどちらかの引数がないグループ・チャンネル数ならfalse
		/// </summary>
		/// <param name="src"></param>
		/// <param name="dst"></param>
		/// <returns></returns>
		protected static bool IsTestSettingChannelChanged(TestSetting src, TestSetting dst)
		{
			// Returns true when the group count differs, any group's channel count differs, or
			// alarms are set in one setting and not the other. Channel identities are not
			// compared, so swapping one channel for another with equal counts gives false.
			bool result = (src.Groups.Count == dst.Groups.Count);
			for (int i = 0; result && i < src.Groups.Count; ++i)
			{
				result = (src.Groups[i].Channels.Count == dst.Groups[i].Channels.Count);
			}
			// アラーム判定の出し入れがあればおなじにはなることがないようにする。
			if(result)
			{
				bool srcIsAlarmSetted = src.IsAlarmSetted();
				bool dstIsAlarmSetted = dst.IsAlarmSetted();
				result = (srcIsAlarmSetted && dstIsAlarmSetted) || (!srcIsAlarmSetted && !dstIsAlarmSetted);
			}
			return !result;
		}

		protected void NotifyTBTestChanged()
		{
			// Marks this test as modified in the shared database context.
			GlobalDBContext.Context.SetTBTestModified(Setting.ID);
		}

		/// <summary>
		/// 設定が一つでも使われているか
		/// </summary>
		/// <param name="setting"></param>
		/// <returns></returns>
		public static bool IsDisplaySettingUsed(DisplaySetting setting)
		{
			// Scans only groups marked in use and stops at the first wave with a logical channel
			// that is in use; empty slots are ignored.
			bool ret = false;
			for (int i = 0; i < setting.groups.Length && !ret; ++i)
			{
				GroupSetting g = setting.groups[i];
				for (int j = 0; j < g.waves.Length && g.use && !ret; ++j)
				{
					if (g.waves[j].logicalChNo >= 0)
					{
						ret = g.waves[j].use;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// 表示全部設定。とりあえず。
		/// </summary>
		/// <param name="setting"></param>
		/// <param name="use"></param>
		public static void SetDisplaySettingUse(DisplaySetting setting, bool use)
		{
			// Sets use on every wave with a logical channel and on its group; groups holding only
			// empty slots keep their current flag.
			for (int i = 0; i < setting.groups.Length; ++i)
			{
				GroupSetting g = setting.groups[i];
				for (int j = 0; j < g.waves.Length; ++j)
				{
					if (g.waves[j].logicalChNo >= 0)
					{
						g.waves[j].use = use;
						g.use = use;
					}
				}
			}
		}
		#endregion

	}
}
