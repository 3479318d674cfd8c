/*
 * Starts one full application instance per test. Each gets fresh device and data folders under the
 * temp path and a unit description file, then environment variables name these and the link
 * address. MainForm is then joined to a controller and shown. These variables and the static
 * fields are process-wide, so test parallelization is off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dalrovo.Hardware;
using Sigma.Controller;
using Sigma.Model.Mediator;
using Sigma.Model.ObserverPattern;
using Sigma.Model.ViewMind;
using Sigma.View;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sigma.Tests
{
	public sealed class TestUnit : IDisposable
	{
		/// <summary>
		/// Link port, which only local units advance, so a remote built afterwards shares it.
		/// </summary>
		private static int sPort = 47300;
		[ThreadStatic]
		private static System.Windows.Forms.Timer sAnswering;
		/// <summary>
		/// Unit that receives recorded messages; each constructor replaces it.
		/// </summary>
		private static TestUnit sCurrent;
		private static readonly HashSet<Form> sSeen = new HashSet<Form>();
		public readonly string Device, Data;
		public readonly List<string> Messages = new List<string>();
		public DialogResult Answer = DialogResult.Yes;
		public MainForm Form;
		public AbstractGenericActionController Controller;
		public TesterDevice Hardware;

		public TestUnit(string type, bool local = true, string probe = "None", Func<AbstractGenericActionController, IObserverEvent> events = null, params string[] files)
		{
			Device = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sigma-dev-" + Guid.NewGuid())).FullName;
			Data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sigma-data-" + Guid.NewGuid())).FullName;
			Write("unit", "type=" + type + "\nlocal=" + local.ToString().ToLower() + "\nbattery=77\nprobe=" + probe + "\nfarend=WiremapMode");
			// files holds name and content pairs; an unpaired last entry is skipped.
			for (int i = 0; i + 1 < files.Length; i += 2)
			{
				Write(files[i], files[i + 1]);
			}
			if (local)
			{
				sPort++;
			}
			Environment.SetEnvironmentVariable("SIGMA_DEVICE", Device);
			Environment.SetEnvironmentVariable("SIGMA_DATA", Data);
			Environment.SetEnvironmentVariable("SIGMA_LINK", "127.0.0.1:" + sPort);
			Form = new MainForm();
			Controller = Program.Join(Form, events ?? Program.EventControllerFor);
			Hardware = TesterDevice.Current;
			Form.Show();
			sCurrent = this;
			if (sAnswering == null)
			{
				sAnswering = new System.Windows.Forms.Timer { Interval = 50 };
				sAnswering.Tick += prvAnswerBoxes;
				sAnswering.Start();
			}
		}

		public SigmaModelMediatorFacade Facade
		{
			get { return Controller.ModelMediatorFacade; }
		}

		public UIStates State
		{
			get { return Facade.StateMachineController.GetCurrentState(); }
		}

		public void Write(string file, string content)
		{
			File.WriteAllText(Path.Combine(Device, file), content);
		}

		/// <summary>
		/// Each form not yet seen that has a MessageText control has its text recorded. If the form
		/// has buttons and Answer is not None, it closes with Answer when a button offers it,
		/// otherwise with the first button's result.
		/// </summary>
		private static void prvAnswerBoxes(object sender, EventArgs e)
		{
			foreach (var f in Application.OpenForms.Cast<Form>().Where(f => !sSeen.Contains(f)).ToList())
			{
				var text = f.Controls.Find("MessageText", true);
				if (text.Length == 0)
				{
					continue;
				}
				sSeen.Add(f);
				sCurrent.Messages.Add(text[0].Text);
				var buttons = f.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).Select(b => b.DialogResult).ToList();
				if (buttons.Count > 0 && sCurrent.Answer != DialogResult.None)
				{
					f.DialogResult = buttons.Contains(sCurrent.Answer) ? sCurrent.Answer : buttons[0];
				}
			}
		}

		public void WaitFor(Func<bool> condition)
		{
			// Pumps the message loop every 10 ms so form, timer and device events progress, and
			// fails the test after 20 seconds.
			var end = DateTime.Now.AddSeconds(20);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public void Settle()
		{
			var end = DateTime.Now.AddMilliseconds(600);
			WaitFor(() => DateTime.Now > end);
		}

		public void Click(string button)
		{
			((Button)Form.Controls.Find(button, true)[0]).PerformClick();
		}

		public string Text(string control)
		{
			return Form.Controls.Find(control, true)[0].Text;
		}

		public void Raise(string deviceEvent)
		{
			Hardware.Raise(deviceEvent);
		}

		/// <summary>
		/// The device simulation stops before the database closes and the form is disposed.
		/// </summary>
		public void Dispose()
		{
			Hardware.Stop();
			if (Facade.Db != null)
			{
				Facade.Db.closeAndDisposeDbConnection();
			}
			Form.Dispose();
		}
	}
}
