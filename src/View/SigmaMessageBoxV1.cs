/*
 * Shows message dialogs on the thread that constructed the object, marshalling through a hidden
 * control whose handle is created up front. ShowMessageBox blocks for the user's answer, while
 * ShowMessageBoxOk and ShowModalMode only post the dialog. ShowModalMode's dialog has no buttons
 * and stays open until code closes it. Each shown dialog is tracked in a locked list so CloseAsync
 * can close them all after a delay, and dismissing any dialog with a non-Cancel result also closes
 * any open button-less ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Sigma.Model.Interfaces;
using Sigma.Model.Utilities;

namespace Sigma.View
{
	public class SigmaMessageBoxV1 : ISigmaMessageBox
	{
		private readonly Control mInvoker = new Control();
		private readonly List<Form> mOpen = new List<Form>();

		public SigmaMessageBoxV1()
		{
			// Creating the handle now lets Invoke and BeginInvoke marshal calls to this thread
			// before anything has been shown.
			mInvoker.CreateControl();
		}

		private Form prvCreate(string caption, string text, MessageBoxButtons buttons)
		{
			var f = new Form { Text = string.IsNullOrEmpty(caption) ? "Sigma" : caption, Size = new Size(380, 170), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false };
			var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
			// YesNo gives No and Yes, OK gives OK, and any other value, such as the -1 used for
			// modal mode, gives no buttons.
			var results = (buttons == MessageBoxButtons.YesNo) ? new[] { DialogResult.No, DialogResult.Yes } : (buttons == MessageBoxButtons.OK) ? new[] { DialogResult.OK } : new DialogResult[0];
			foreach (var r in results)
			{
				panel.Controls.Add(new Button { Text = r.ToString(), DialogResult = r });
			}
			f.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Name = "MessageText" });
			f.Controls.Add(panel);
			return f;
		}

		private DialogResult prvShow(Form f)
		{
			lock (mOpen)
			{
				mOpen.Add(f);
			}
			var r = f.ShowDialog();
			lock (mOpen)
			{
				mOpen.Remove(f);
			}
			f.Dispose();
			if (r != DialogResult.Cancel)
			{
				// A form closed by code reports Cancel, so closing a button-less box here does not
				// start another round of closing.
				prvClose(o => !o.Controls.OfType<FlowLayoutPanel>().Any(p => p.HasChildren));
			}
			return r;
		}

		private void prvClose(Func<Form, bool> which)
		{
			lock (mOpen)
			{
				// Walks the list backwards, so the most recently shown dialogs close first.
				for (int i = mOpen.Count - 1; i >= 0; i--)
				{
					if (which(mOpen[i]))
					{
						mOpen[i].Close();
					}
				}
			}
		}

		private void prvPost(string text, MessageBoxButtons buttons)
		{
			mInvoker.BeginInvoke((MethodInvoker)(() => prvShow(prvCreate(null, text, buttons))));
		}

		public void ShowModalMode(string text)
		{
			prvPost(text, (MessageBoxButtons)(-1));
		}

		public void ShowMessageBoxOk(string text)
		{
			prvPost(text, MessageBoxButtons.OK);
		}

		public DialogResult ShowMessageBox(string caption, string text, MessageBoxIcon icon, MessageBoxButtons buttons)
		{
			return (DialogResult)mInvoker.Invoke((Func<DialogResult>)(() => prvShow(prvCreate(caption, text, buttons))));
		}

		public void CloseAsync(int delayMs = 0)
		{
			ThreadHelper.CreateThread(delegate
			{
				// The delay runs on a background thread, so the caller returns at once.
				Thread.Sleep(delayMs);
				mInvoker.BeginInvoke((MethodInvoker)(() => prvClose(f => true)));
			}, true).Start();
		}
	}
}
