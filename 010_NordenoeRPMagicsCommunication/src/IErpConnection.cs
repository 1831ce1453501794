/*
 * Exposes a connection's WCF communication state and a way to close it.
 */
using System.ServiceModel;

namespace Nordeno.eRP.Magics.Communication
{
	internal interface IErpConnection
	{
		CommunicationState State { get; }
		void CloseConnection();
	}
}
