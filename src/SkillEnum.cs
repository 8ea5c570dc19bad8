/*
 * Names the ImproveSkill value that means no sphere is needed, for comparisons with skill fields.
 */
public static class SkillEnum
{
	public const ImproveSkill NoSkill = ImproveSkill.None;
}
