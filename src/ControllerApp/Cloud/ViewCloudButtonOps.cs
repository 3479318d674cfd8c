/*
 * Lets the controller show or hide the Wi-Fi ad hoc and Bluetooth buttons.
 */
namespace Sigma.View
{
	public interface IViewCloudButtonOps
	{
		void SetWifiAdhocButtonVisibility(bool visibility);

		void SetBluetoothButtonVisibility(bool visibility);
	}
}
