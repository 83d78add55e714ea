/*
 * Five weapon bind points, W_BP_01 to W_BP_05, valued 0 through 4.
 */
namespace Battle
{
	public enum WeaponBindPoint
	{
		W_BP_01,
		W_BP_02,
		W_BP_03,
		W_BP_04,
		W_BP_05
	}
}
