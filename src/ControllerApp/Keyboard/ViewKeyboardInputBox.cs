/*
 * On-screen keyboard contract: keyboards are registered per mode, and showing one returns whether
 * input was accepted, the trimmed text, and an optional parsed number.
 */
using Sigma.Model.Data;

namespace Sigma.View
{
	public class KeyboardInputOutputData
	{
		public bool IsDataAccepted = false;

		public string DataStringTrimmed = string.Empty;

		public decimal? parsedNumericData = null;
	}

	public interface IViewKeyboardInputBox
	{
		void AddKeyBoard(KeyboardMode k, ABaseViewKeyboard i);

		KeyboardInputOutputData ShowMultilineKeyboard (string title, string currentText, bool multiline, KeyboardMode mode);

		void CloseKeyBoardInput ();

		void ChangeLanguage (LanguageID lang);
	}
}
