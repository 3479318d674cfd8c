/*
 * Builds and holds every model service for one tester. The constructor opens the device named in
 * settings, reads the unit type, and wires settings stores, controllers and device operations in
 * dependency order. LabelingValidationFactory picks a label validation by test type.
 * AudioController plays a sound file on a separate thread when sound is enabled. LimitLoader,
 * SigmaComms and Db are not set by the constructor and stay null until assigned.
 */
using System;
using System.IO;
using System.Media;
using Dalrovo.Hardware;
using Sigma.Model.Communications;
using Sigma.Model.Data;
using Sigma.Model.Driver;
using Sigma.Model.Interfaces;
using Sigma.Model.Labeling;
using Sigma.Model.Localization;
using Sigma.Model.Rules;
using Sigma.Model.Settings;
using Sigma.Model.Utilities;
using Sigma.Model.ViewMind;
using Sigma.View;
using Xport.APIs.DatabaseModule;

namespace Sigma.Model.Mediator
{
	public static class LabelingValidationFactory
	{
		/// <summary>
		/// Copper (and its NE alias) gives copper validation, and MPO (and F_X5) gives MPO
		/// validation; every other value, None and InspectionProbe included, gives fiber
		/// validation.
		/// </summary>
		public static ABaseLabelingValidation GetLabelingValidation(TestType t)
		{
			switch (t)
			{
			case TestType.Copper:
				return new CopperLabelingValidation();
			case TestType.MPO:
				return new MPOLabelingValidation();
			default:
				return new FiberLabelingValidation();
			}
		}
	}

	public class AudioController : IDisposable
	{
		private SettingsStore<SystemSettingsData> mSystemSettings;
		private SoundPlayer mPlayer;
		private bool mSoundEnabled;

		public AudioController(SettingsStore<SystemSettingsData> systemSettings)
		{
			mSystemSettings = systemSettings;
		}

		/// <summary>
		/// Must run before PlayAudio, which stays silent while mSoundEnabled keeps its false
		/// default; a later settings change needs another call.
		/// </summary>
		public void SetAudioSettings()
		{
			mSoundEnabled = mSystemSettings.FetchData().SoundEnabled;
		}

		public void PlayAudio(string wavPath)
		{
			if (mSoundEnabled)
			{
				// Disposes the previous player before a new one replaces it.
				Dispose();
				// Resolves the path against the application folder: "\Sounds\pass.wav" loses its
				// leading backslash and becomes Sounds/pass.wav under the base directory on a
				// platform that uses '/'.
				var player = mPlayer = new SoundPlayer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, wavPath.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar)));
				// PlaySync runs on its own thread, so the caller doesn't wait for the sound to
				// finish.
				ThreadHelper.CreateThread(player.PlaySync, true).Start();
			}
		}

		public void Dispose()
		{
			if (mPlayer != null)
			{
				mPlayer.Dispose();
			}
		}
	}

	public class SigmaModelMediatorFacade
	{
		public SigmaModelMediatorFacade()
		{
			var device = TesterDevice.FromSetting();
			var folder = SettingsFolder.Path;
			UnitInfo = new UnitInfo(device);
			// UnitInfo must exist first, since its boot-up type chooses the measurement
			// implementation.
			DalrovoFacade = new DalrovoFacade(device, UnitInfo.UnitTypeOnBootUp);
			SigmaMessageBox = new SigmaMessageBoxV1();
			ManagedTestSetting = new SettingsStore<ConsolidatedSettings>(folder);
			LabelSettingData = new SettingsStore<LabelSettingsData>(folder);
			ProjectSettings = new SettingsStore<ProjectSettingsData>(folder);
			ManagedSystemSetting = new SettingsStore<SystemSettingsData>(folder);
			// Receives this facade while construction is still under way; it reads the facade's
			// members only when pushing, by which time they are all set.
			PushMessageController = new PushMessageController(this);
			SigmaDateTime = new SigmaDateTime();
			DbFacadeOps = new DbFacadeOps(this, folder);
			TestViewMind = new TestViewMind();
			LabelManagerController = new LabelManagerController(LabelSettingData, folder);
			LanguageMgrController = new LanguageMgrController();
			StateMachineController = new StateMachineController();
			ComplexCloudController = new ComplexCloudController();
			AudioController = new AudioController(ManagedSystemSetting);
			LocatorViewMind = new LocatorViewMind();
			TestResultsContainer = new TestResultsContainer();
			var ops = new DeviceOps(device, ManagedSystemSetting);
			// One DeviceOps instance serves all five roles, so they share the same device and
			// system settings store.
			PowerMeterOps = InspectionProbeOps = MPOOps = SystemSettingsOps = ToneGeneratorOps = ops;
			RemoteViewDataTransferController = new RemoteViewDataTransferController();
		}

		public UnitInfo UnitInfo { get; private set; }
		public DalrovoFacade DalrovoFacade { get; private set; }
		public ABaseLimitLoader LimitLoader { get; set; }
		public ISigmaMessageBox SigmaMessageBox { get; private set; }
		public ISigmaComm SigmaComms { get; set; }
		public PushMessageController PushMessageController { get; private set; }
		public SettingsStore<ConsolidatedSettings> ManagedTestSetting { get; private set; }
		public SettingsStore<LabelSettingsData> LabelSettingData { get; private set; }
		public SettingsStore<ProjectSettingsData> ProjectSettings { get; private set; }
		public SettingsStore<SystemSettingsData> ManagedSystemSetting { get; private set; }
		public SigmaDateTime SigmaDateTime { get; private set; }
		public ResultsDatabase Db { get; set; }
		public DbFacadeOps DbFacadeOps { get; private set; }
		public TestViewMind TestViewMind { get; private set; }
		public LabelManagerController LabelManagerController { get; private set; }
		public LanguageMgrController LanguageMgrController { get; private set; }
		public StateMachineController StateMachineController { get; private set; }
		public ComplexCloudController ComplexCloudController { get; private set; }
		public AudioController AudioController { get; private set; }
		public LocatorViewMind LocatorViewMind { get; private set; }
		public TestResultsContainer TestResultsContainer { get; private set; }
		public DeviceOps PowerMeterOps { get; private set; }
		public DeviceOps InspectionProbeOps { get; private set; }
		public DeviceOps MPOOps { get; private set; }
		public DeviceOps SystemSettingsOps { get; private set; }
		public DeviceOps ToneGeneratorOps { get; private set; }
		public RemoteViewDataTransferController RemoteViewDataTransferController { get; private set; }
	}
}
