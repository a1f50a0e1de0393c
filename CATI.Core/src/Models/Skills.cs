/*
 * Skill levels. Proficiency adds None at -1, so its Beginner is 0, as in Skill.
 */
namespace CATI.Core.Models
{
    public enum Skill { Beginner, Intermediate, Advanced }
    public enum Proficiency { None = -1, Beginner, Intermediate, Advanced }
}
