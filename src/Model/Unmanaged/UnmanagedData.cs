/*
 * Defines the settings and raw-result shapes used on the device side. It also defines a marshaller
 * that fetches a settings object from the current tester by the name of an enum member, hands out
 * a deep copy and, when built for write-back, pushes that copy to the device on Dispose. Losses in
 * the settings classes are shorts in hundredths of a dB, and the result converters divide them by
 * 100. Raw copper measurements default to NaN so the converter can tell which groups were
 * measured.
 */
using System;
using Dalrovo.Hardware;
using Sigma.Model.Data;
using Sigma.Model.Utilities;

namespace Sigma.Model.Unmanaged
{
	public enum UnmanageDataMarshallerTypeE { CopperTestSettingsMarshalling, FiberTestSettings, MpoTestSettingsUnmanaged }

	public enum AutotestMode { ManualFlexMode }

	public enum TestConfiguration { BNCMode }

	public class UnmanagedDataMarshaller<T> : IDisposable where T : class, new()
	{
		private bool mWriteBack;
		private string mName;
		private T mStructure;

		public UnmanagedDataMarshaller(bool writeBack, UnmanageDataMarshallerTypeE type)
		{
			mWriteBack = writeBack;
			// The enum member's name, such as FiberTestSettings, is the key for both the device
			// read and the device write.
			mName = type.ToString();
		}

		public T GetStructure()
		{
			var o = TesterDevice.Current.GetSettings(mName) as T;
			// A missing object, or one of the wrong type, yields new defaults. Otherwise edits go
			// to the clone rather than to the object the device returned.
			mStructure = (o == null) ? new T() : IDeepClonerFactory.GetDefaultDeepCloner().DeepClone(o);
			return mStructure;
		}

		public void Dispose()
		{
			// Nothing is written when write-back is off or GetStructure was never called. When
			// GetStructure ran more than once, the last structure fetched is the one written.
			if (mWriteBack && mStructure != null)
			{
				TesterDevice.Current.SetSettings(mName, mStructure);
			}
		}
	}

	[Serializable]
	public class CopperTestSettings
	{
		public AutotestMode testMode;
		public int iNVP;
		public TestConfiguration testConfiguration;
		public CuTestOption testOption = new CuTestOption();
		public CuCableInfo cableInfo = new CuCableInfo();
		public CuConnectorInfo connectorInfo = new CuConnectorInfo();
	}

	[Serializable]
	public class CuTestOption
	{
		public byte bMarginalPassEnabled, b3dbRuleEnabled, bLocatorEnabled, bACwiremapEnabled, bSavePhaseData;
		public byte bWiremapTestEnabled, bSingleEndedTestEnabled, bDirectAttachEnabled, bCrossOverTestEnabled;
		public int nCrossOverType;
	}

	[Serializable]
	public class CuCableInfo
	{
		public TestLimitGrade cableGrade;
		public byte cableImpedance;
		public CableConnectorType cableType;
		public byte[] chCablePairs = new byte[8];
	}

	[Serializable]
	public class CuConnectorInfo
	{
		public TestLimitGrade connectorGrade;
		public string connectorType;
	}

	[Serializable]
	public class FiberTestSettings
	{
		public float fNVP;
		public byte fiberTestModeBiDirectional;
		public byte fiberTestModeLoopBack;
		public int fiberTestParameters;
		public int jumperNumbers;
		public ConnectorSpliceData connectorSpliceData = new ConnectorSpliceData();
		public FiberLimit fiberLimit = new FiberLimit();
		public GUIsettings GUIsettings = new GUIsettings();
	}

	[Serializable]
	public class ConnectorSpliceData
	{
		public int nSplices;
		/// <summary>
		/// Both losses are in hundredths of a dB per item and are multiplied by nSplices and
		/// nConnectors in the fiber budget.
		/// </summary>
		public short lossPerSplice;
		public int nConnectors;
		public short lossPerConnector;
	}

	[Serializable]
	public class FiberLimit
	{
		public int lengthLimit;
		public byte linkValidationActive;
		/// <summary>
		/// Fixed loss budgets in hundredths of a dB. They replace the per-km budget when
		/// linkValidationActive is 1.
		/// </summary>
		public short linkValidationLimitLambda1MM, linkValidationLimitLambda1SM, linkValidationLimitLambda2MM, linkValidationLimitLambda2SM;
		public byte lossLengthTestsActive;
		/// <summary>
		/// Loss per km in hundredths of a dB for each wavelength and fiber mode; the converter
		/// multiplies these by the length in km.
		/// </summary>
		public short lossPerKmLimitLambda1MM, lossPerKmLimitLambda2MM, lossPerKmLimitLambda1SM, lossPerKmLimitLambda2SM;
	}

	[Serializable]
	public class GUIsettings
	{
		public byte[] chLimitType = new byte[64];
	}

	[Serializable]
	public class MpoTestSettingsUnmanaged
	{
		public float LossLimit;
		public short ChannelsUnderTest;
	}

	public class CopperTestResultFull
	{
		/// <summary>
		/// Indexed by pin number 1 to 8; entry 0 is ignored by the straight-through check.
		/// </summary>
		public int[] FarEndPins = new int[9];
		/// <summary>
		/// NaN means not measured. The converter skips length when LengthM is NaN and skips all
		/// three transmission values when InsertionLoss is NaN.
		/// </summary>
		public float LengthM = float.NaN;
		public float InsertionLoss = float.NaN;
		public float Next = float.NaN;
		public float ReturnLoss = float.NaN;
		public DualDeviceInfoManaged DualDeviceInfo;
	}

	public class FiberTier1TestResult
	{
		public float LengthM;
		public float Loss1;
		public float Loss2;
		public bool SingleMode;
	}

	public class MpoTestResultUnmanaged
	{
		/// <summary>
		/// Empty by default, which gives no channel checks.
		/// </summary>
		public float[] ChannelLoss = new float[0];
	}

	public class InspectionProbeTestResult
	{
		public int PassCount;
		public int FailCount;
	}
}
