/*
 * Adds nothing to ResponseGeneric and only gives the cash-out reply its own type.
 */
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace CATI.Core.Network
{
    public class ResponseBillingCashout : ResponseGeneric
    {
    }
}
