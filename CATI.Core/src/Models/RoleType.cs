/*
 * Three interview roles, numbered 0 to 2 by position.
 */
namespace CATI.Core.Models
{
    public enum RoleType
    {
        Operator,
        Supervisor,
        Manager
    }
}
