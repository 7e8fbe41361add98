/*
 * Map kinds numbered from zero. Max is 6, the count of kinds before it.
 */
namespace FenvaLia
{
	public enum MapType
	{
		Normal = 0,
		Elite,
		Guild,
		Activity,
		Far,
		WorldBoss,
		Max
	}
}
