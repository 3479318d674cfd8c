/*
 * Bundles the save screen's widgets and save origin for IAutotestCommonSaving.Subscribe.
 * GetContainer returns a new instance whose widget fields are all null.
 */
using System.Windows.Forms;
using Resco.UIElements;
using Sigma.Model.Data;

namespace Sigma.View
{
    public class AutotestSaveDataUi
    {
		public SaveFromE Origin;

		public UIButton UiButtonSave;
		public UILabel UiCurrentLabel;
		public UILabel UiLabelLimit;

		public UIPanel UiPanelHeader;
		public OptionLabel UiOptionNextLabel;
		public UIImage UiImagePassFail;

		public static AutotestSaveDataUi GetContainer()
		{ 
			return new AutotestSaveDataUi();
		}
	}
}
