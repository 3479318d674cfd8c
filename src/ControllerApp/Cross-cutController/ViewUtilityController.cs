/*
 * Runs a delegate on a WinForms control's UI thread, either directly when the caller is already on
 * it or queued with BeginInvoke. ViewUtilityController binds a parent form, so callers can omit
 * the control. DialogResult helpers sort answers into accepted or cancelled.
 */
using System.Windows.Forms;
using Sigma.Model.Utilities;

namespace Sigma.Controller
{
	public interface IViewUtilityController
	{
		void ViewMethodAutoInvokeIfNeeded (DelegateVoidReturnVoidParam d);

		void ViewMethodAutoInvokeIfNeeded (Control c, DelegateVoidReturnVoidParam d);
	}

	public class ViewUtilityCrossCut
	{
		private static object objLock = new object();

		/// <summary>
		/// Off the UI thread this returns before the delegate runs. On the UI thread the delegate
		/// runs synchronously before returning.
		/// </summary>
		public static void ViewMethodAutoInvokeIfNeeded(Control c, DelegateVoidReturnVoidParam d) 
		{		
			if (c.InvokeRequired) {				
				c.BeginInvoke (d);
			} else {
				d.Invoke();				
			}				
		}

		/// <summary>
		/// This always queues, even on the UI thread, so the delegate runs only after the current
		/// message handling ends.
		/// </summary>
		public static void ViewMethodForceInvoke(Control c, DelegateVoidReturnVoidParam d) 
		{
			c.BeginInvoke (d);				
		}

		/// <summary>
		/// OK and Yes count as accepted and only Cancel counts as cancelled, so results such as No
		/// or Abort satisfy neither helper.
		/// </summary>
		public static bool IsDialogResultOkOrYes(DialogResult dr)
		{
			return (dr == DialogResult.OK || dr == DialogResult.Yes);
		}

		public static bool IsDialogResultCancelled(DialogResult dr)
		{
			return (dr == DialogResult.Cancel);
		}
	}

	public class ViewUtilityController : IViewUtilityController
	{
		Control mParentForm;

		public ViewUtilityController (Control parentform)
		{
			mParentForm = parentform;
		}

		public void ViewMethodAutoInvokeIfNeeded (DelegateVoidReturnVoidParam d) 
		{		
			ViewUtilityCrossCut.ViewMethodAutoInvokeIfNeeded (mParentForm, d);
		}

		public void ViewMethodAutoInvokeIfNeeded (Control c, DelegateVoidReturnVoidParam d) 
		{		
			ViewUtilityCrossCut.ViewMethodAutoInvokeIfNeeded (c, d);
		}
	}
}
