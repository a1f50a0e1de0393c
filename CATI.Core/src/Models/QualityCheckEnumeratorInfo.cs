/*
 * Base holding an enumerator's ID and name, inherited by QualityCheckData.
 */
using GarmeRia.Package.Survey.Models;

namespace CATI.Core.Models
{
    public class QualityCheckEnumeratorInfo
    {
        public string EnumeratorId { get; set; }

        public string EnumeratorName { get; set; }
    }
}
