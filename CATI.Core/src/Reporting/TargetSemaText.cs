/*
 * Registers an NLog network target under the name TargetSemaText, adding no behavior of its own.
 */
using NLog.Targets;

namespace CATI.Core.Reporting
{
    [Target("TargetSemaText")]
    public sealed class TargetSemaText : NetworkTarget
    {
        
    }
}
