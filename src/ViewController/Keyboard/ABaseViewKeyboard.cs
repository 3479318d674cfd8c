/*
 * Base for on-screen keyboards, plus a record of a key and whether it was entered by hand. One
 * static parent form is shared by every keyboard. RevertBackToOriginalParent reattaches to it, so
 * SetParentForm should run first; otherwise null is passed.
 */
using System.Windows.Forms;
using Sigma.Model.Data;

namespace Sigma.View
{
	public class KeyEventData
	{
		public Keys keys;
		public bool manualInput;

		public KeyEventData(Keys k, bool manualinput)
		{
			keys = k;
			manualInput = manualinput;
		}
	}

	public abstract class ABaseViewKeyboard
	{
        protected static Form mParentForm;

		public abstract void ShowKeyboard();

		public abstract void HideKeyboard();

		public abstract void ChangeKeyboardFormParent(Form parent);

		public abstract void ChangeLanguage(LanguageID langId);

		public static void SetParentForm(Form f)
		{
			mParentForm = f;
		}

		public void RevertBackToOriginalParent()
		{		
            ChangeKeyboardFormParent (mParentForm);
		}
	}
}
