using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dalrovo.Hardware;
using Sigma.Controller;
using Sigma.Model.Mediator;
using Sigma.Model.ViewMind;
using Sigma.View;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sigma.Tests
{
	public sealed class TestUnit : IDisposable
	{
		private static int sPort = 47300;
		private readonly System.Windows.Forms.Timer mAnswering = new System.Windows.Forms.Timer { Interval = 50 };
		private readonly HashSet<Form> mSeen = new HashSet<Form>();
		public readonly string Device, Data;
		public readonly List<string> Messages = new List<string>();
		public DialogResult Answer = DialogResult.Yes;
		public MainForm Form;
		public AbstractGenericActionController Controller;
		public TesterDevice Hardware;

		public TestUnit(string type, bool local = true, string probe = "None", bool newLink = true, params string[] files)
		{
			Device = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sigma-dev-" + Guid.NewGuid())).FullName;
			Data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sigma-data-" + Guid.NewGuid())).FullName;
			Write("unit", "type=" + type + "\nlocal=" + local.ToString().ToLower() + "\nbattery=77\nprobe=" + probe + "\nfarend=WiremapMode");
			for (int i = 0; i + 1 < files.Length; i += 2)
			{
				Write(files[i], files[i + 1]);
			}
			if (newLink)
			{
				sPort++;
			}
			Environment.SetEnvironmentVariable("SIGMA_DEVICE", Device);
			Environment.SetEnvironmentVariable("SIGMA_DATA", Data);
			Environment.SetEnvironmentVariable("SIGMA_LINK", "127.0.0.1:" + sPort);
			Form = new MainForm();
			Controller = Program.Join(Form, local);
			Hardware = TesterDevice.Current;
			Form.Show();
			mAnswering.Tick += prvAnswerBoxes;
			mAnswering.Start();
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

		private void prvAnswerBoxes(object sender, EventArgs e)
		{
			foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f != Form && !mSeen.Contains(f)).ToList())
			{
				var text = f.Controls.Find("MessageText", true);
				if (text.Length == 0)
				{
					continue;
				}
				mSeen.Add(f);
				Messages.Add(text[0].Text);
				var buttons = f.Controls.Find("", true).OfType<Button>().Select(b => b.DialogResult).ToList();
				if (buttons.Count > 0)
				{
					f.DialogResult = buttons.Contains(Answer) ? Answer : buttons[0];
				}
			}
		}

		public void WaitFor(Func<bool> condition)
		{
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

		public void Dispose()
		{
			mAnswering.Dispose();
			Hardware.Stop();
			if (Facade.Db != null)
			{
				Facade.Db.closeAndDiposeDbConnection();
			}
			Form.Dispose();
		}
	}
}
