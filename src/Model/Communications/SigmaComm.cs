/*
 * Carries messages between testers over the device link. SigmaCommV1 sends each object as one type
 * byte followed by its serialized bytes, and splits incoming frames the same way. Incoming
 * messages are queued and handed out one at a time: one becomes pending, SIGMA_MESSAGE_RECEIVED is
 * raised, and the next waits until the pending one is flushed. PushMessageController builds
 * SigmaCommData payloads for settings, labels and duplicate-label questions and sends them as
 * PUSH_ATION messages; the results overview goes out separately as REMOTE_VIEW_DATA. SigmaDateTime
 * keeps a clock offset, so pushed timestamps follow an externally set time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrovo.Hardware;
using Sigma.Model.Data;
using Sigma.Model.Labeling;
using Sigma.Model.Mediator;
using Sigma.Model.Utilities;

namespace Sigma.Model.Communications
{
	/// <summary>
	/// The numeric value travels as the first byte of every frame, so reordering members changes
	/// what both ends read.
	/// </summary>
	public enum SigmaCommMsgType : byte { PUSH_ATION, REMOTE_VIEW_DATA }

	public enum LabelSigmaCommDataOpE { NOTHING, REMOTE_DO_U_WANT_TO_CONTINUE_QUESTION }

	public interface ISigmaComm
	{
		void SetReceiveStatus(bool enabled);

		SigmaMsgData GetSigmaMessage();

		void FlushMessagesAndEnableNewRxReception();

		bool SendSigmaMessage(SigmaCommMsgType type, object data);
	}

	public class SigmaMsgData
	{
		/// <summary>
		/// Payload length, not counting the type byte.
		/// </summary>
		public int LenOfDataArray;
		public SigmaCommMsgType MessageType;
		public byte[] DataBytes;
	}

	/// <summary>
	/// Payload of every PUSH_ATION message; each sender in PushMessageController sets one flag or
	/// operation with its matching field and leaves the rest at defaults.
	/// </summary>
	[Serializable]
	public class SigmaCommData
	{
		public bool bPushSettingToRemote;
		public DataForRemoteOnly DataRemote;
		public bool bPushRemoteLabel;
		public RemoteLabelToFarEnd LabelToSend;
		public bool bLabelFromRemoteForValidation;
		public RemoteLabelToFarEnd LabelToSendForValidation;
		public LabelSigmaCommDataOpE labelDuplicateCommDataOp;
	}

	[Serializable]
	public class DataForRemoteOnly
	{
		public DateTime dateTime;
		public ConsolidatedSettings ConsolidatedData;
		public LabelSettingsData LabelData;
		public ProjectSettingsData ProjectSetting;
		public LengthUnit LengthMetricUnit;
		public string DateTimeFormat;
	}

	[Serializable]
	public class RemoteLabelToFarEnd
	{
		public string Label;
		public bool isSaved;
	}

	[Serializable]
	public class RemoteViewData
	{
		public string[] dataViewFieldsOverview;
	}

	public class SigmaCommV1 : ISigmaComm
	{
		private TesterDevice mDevice;
		/// <summary>
		/// Messages waiting behind mPending; this instance is also the lock for the queue, mPending
		/// and mReceiveEnabled.
		/// </summary>
		private readonly Queue<SigmaMsgData> mReceived = new Queue<SigmaMsgData>();
		/// <summary>
		/// The one message handed to the consumer; null means the next queued message may be
		/// delivered.
		/// </summary>
		private SigmaMsgData mPending;
		private bool mReceiveEnabled = true;

		public SigmaCommV1(TesterDevice device)
		{
			mDevice = device;
			device.FrameReceived += prvFrameReceived;
		}

		/// <summary>
		/// Splits a frame into type and payload: for a 5-byte frame, MessageType comes from byte 0
		/// and DataBytes holds the other 4. An empty frame has no byte 0 and throws.
		/// </summary>
		private void prvFrameReceived(byte[] frame)
		{
			lock (mReceived)
			{
				mReceived.Enqueue(new SigmaMsgData { MessageType = (SigmaCommMsgType)frame[0], DataBytes = frame.Skip(1).ToArray(), LenOfDataArray = frame.Length - 1 });
				prvDeliverNext();
			}
		}

		/// <summary>
		/// Delivers only when nothing is pending, reception is on and something is queued, so at
		/// most one message is outstanding. The event is raised while the lock is held; the same
		/// thread can re-enter it, other threads wait.
		/// </summary>
		private void prvDeliverNext()
		{
			if (mPending == null && mReceiveEnabled && mReceived.Count > 0)
			{
				mPending = mReceived.Dequeue();
				mDevice.Raise(DalrovoEventId.SIGMA_MESSAGE_RECEIVED.ToString());
			}
		}

		/// <summary>
		/// Disabling keeps new frames queued without delivering them; re-enabling delivers the
		/// oldest at once if nothing is pending.
		/// </summary>
		public void SetReceiveStatus(bool enabled)
		{
			lock (mReceived)
			{
				mReceiveEnabled = enabled;
				prvDeliverNext();
			}
		}

		/// <summary>
		/// Returns the same pending message on every call until
		/// FlushMessagesAndEnableNewRxReception clears it; null when none is pending.
		/// </summary>
		public SigmaMsgData GetSigmaMessage()
		{
			lock (mReceived)
			{
				return mPending;
			}
		}

		/// <summary>
		/// Must be called after each handled message, or the queued messages behind it are never
		/// delivered.
		/// </summary>
		public void FlushMessagesAndEnableNewRxReception()
		{
			lock (mReceived)
			{
				mPending = null;
				prvDeliverNext();
			}
		}

		public bool SendSigmaMessage(SigmaCommMsgType type, object data)
		{
			return mDevice.Send(new[] { (byte)type }.Concat(MemoryStreamHelper.GetArrayByteFromObject(data)).ToArray());
		}
	}

	public class PushMessageController
	{
		private SigmaModelMediatorFacade mFacade;
		private ISigmaComm mComm;

		public PushMessageController(SigmaModelMediatorFacade f)
		{
			mFacade = f;
		}

		/// <summary>
		/// Must be set before any push, since every send goes through mComm.
		/// </summary>
		public void SetISigmaComm(ISigmaComm c)
		{
			mComm = c;
		}

		private void prvPush(SigmaCommData d)
		{
			mComm.SendSigmaMessage(SigmaCommMsgType.PUSH_ATION, d);
		}

		/// <summary>
		/// Replaces the cable label inside the fetched test settings with the current trimmed label
		/// before sending, so the far end gets that label with the settings.
		/// </summary>
		public void PushSettingsToRemote()
		{
			var s = mFacade.ManagedSystemSetting.FetchData();
			var cse = mFacade.ManagedTestSetting.FetchData();
			cse.AutoTestInfoManaged.CableLabel = mFacade.LabelManagerController.GetCurrentTrimmedLabel();
			prvPush(new SigmaCommData
			{
				bPushSettingToRemote = true,
				DataRemote = new DataForRemoteOnly
				{
					dateTime = mFacade.SigmaDateTime.UtcNow,
					ConsolidatedData = cse,
					LabelData = mFacade.LabelSettingData.FetchData(),
					ProjectSetting = mFacade.ProjectSettings.FetchData(),
					LengthMetricUnit = s.LengthMetricUnit,
					DateTimeFormat = s.DateTimeFormat
				}
			});
		}

		/// <summary>
		/// With withRemoteViewData, the results overview follows as a second, separate
		/// REMOTE_VIEW_DATA message.
		/// </summary>
		public void PushLabelToFarEnd(string label, bool isSaved, bool withRemoteViewData)
		{
			prvPush(new SigmaCommData { bPushRemoteLabel = true, LabelToSend = new RemoteLabelToFarEnd { Label = label, isSaved = isSaved } });
			if (withRemoteViewData)
			{
				PushRemoteViewData();
			}
		}

		public void InformRemoteThatLabelAlreadyExist(string label)
		{
			prvPush(new SigmaCommData { labelDuplicateCommDataOp = LabelSigmaCommDataOpE.REMOTE_DO_U_WANT_TO_CONTINUE_QUESTION, LabelToSend = new RemoteLabelToFarEnd { Label = label } });
		}

		public void PushLabelForValidation(string label)
		{
			prvPush(new SigmaCommData { bLabelFromRemoteForValidation = true, LabelToSendForValidation = new RemoteLabelToFarEnd { Label = label } });
		}

		public void PushRemoteViewData()
		{
			mComm.SendSigmaMessage(SigmaCommMsgType.REMOTE_VIEW_DATA, new RemoteViewData { dataViewFieldsOverview = mFacade.Db.GetOverview() });
		}
	}

	public class SigmaDateTime
	{
		/// <summary>
		/// Difference between the externally set UTC time and the system clock; zero until
		/// SetSystemUtcTime runs, so UtcNow is then the system time.
		/// </summary>
		private TimeSpan mOffset;

		/// <summary>
		/// Example: setting 12:00:00 while the system clock reads 11:59:30 stores +30 s; when the
		/// clock later reads 12:10:00, UtcNow returns 12:10:30.
		/// </summary>
		public void SetSystemUtcTime(DateTime utc)
		{
			mOffset = utc - DateTime.UtcNow;
		}

		public DateTime UtcNow
		{
			get { return DateTime.UtcNow + mOffset; }
		}
	}

	public class CommInterface
	{
		public bool IsPaused;

		public void PauseComm()
		{
			IsPaused = true;
		}

		public void ResumeComm()
		{
			IsPaused = false;
		}
	}

	public class ComplexCloudController
	{
		public readonly CommInterface CommInterface = new CommInterface();
	}
}
