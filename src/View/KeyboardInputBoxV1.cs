/*
 * Asks for text in a small modal dialog, showing the on-screen keyboard registered for the
 * requested mode while the dialog is open, and returns the trimmed text with an accepted flag.
 * Numeric mode also requires the text to parse as a decimal. The open dialog is kept in a field so
 * CloseKeyBoardInput can dismiss it from another thread.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sigma.Controller;
using Sigma.Model.Data;
using Sigma.Model.Utilities;

namespace Sigma.View
{
	public class KeyboardInputBoxV1 : IViewKeyboardInputBox
	{
		private readonly Dictionary<KeyboardMode, ABaseViewKeyboard> mKeyboards = new Dictionary<KeyboardMode, ABaseViewKeyboard>();
		private Form mInput;

		public void AddKeyBoard(KeyboardMode k, ABaseViewKeyboard i)
		{
			// Registering a second keyboard for the same mode replaces the first.
			mKeyboards[k] = i;
		}

		public KeyboardInputOutputData ShowMultilineKeyboard(string title, string currentText, bool multiline, KeyboardMode mode)
		{
			var data = new KeyboardInputOutputData();
			ABaseViewKeyboard keyboard;
			// When no keyboard is registered for the mode, none is shown.
			mKeyboards.TryGetValue(mode, out keyboard);
			using (var f = new Form { Text = title, Size = new Size(380, multiline ? 220 : 130), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog })
			{
				var box = new TextBox { Text = currentText, Multiline = multiline, Dock = DockStyle.Fill, Name = "InputText" };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				f.Controls.Add(box);
				f.Controls.Add(ok);
				f.AcceptButton = ok;
				mInput = f;
				if (keyboard != null)
				{
					keyboard.ShowKeyboard();
				}
				// Only the OK button accepts. Closing the dialog any other way, including through
				// CloseKeyBoardInput, leaves the input unaccepted.
				data.IsDataAccepted = f.ShowDialog() == DialogResult.OK;
				if (keyboard != null)
				{
					keyboard.HideKeyboard();
				}
				mInput = null;
				data.DataStringTrimmed = StringHelper.SafeTrimmer(box.Text);
			}
			decimal number;
			if (mode == KeyboardMode.Numeric)
			{
				// Text that does not parse rejects the input: "12.5" yields 12.5, while "abc"
				// yields not accepted and a null number.
				data.IsDataAccepted &= decimal.TryParse(data.DataStringTrimmed, out number);
				data.parsedNumericData = data.IsDataAccepted ? (decimal?)number : null;
			}
			return data;
		}

		public void CloseKeyBoardInput()
		{
			var f = mInput;
			if (f != null)
			{
				ViewUtilityCrossCut.ViewMethodAutoInvokeIfNeeded(f, () => f.Close());
			}
		}

		public void ChangeLanguage(LanguageID lang)
		{
			foreach (var k in mKeyboards.Values)
			{
				k.ChangeLanguage(lang);
			}
		}
	}
}
