using Sigma.Model;
using Xport.APIs.TrueformOst1.Commands;

namespace Sigma.View
{
	public interface IViewToneOps
	{
		void UpdateToolsToneGenGui(bool Tonegenstate);
	}
}
