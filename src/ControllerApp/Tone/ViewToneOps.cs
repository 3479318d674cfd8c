
/*
 * Lets the controller update the tools view to the tone generator's state.
 */
namespace Sigma.View
{
	public interface IViewToneOps
	{
		void UpdateToolsToneGenGui(bool toneGenState);
	}
}
