/// <summary>
/// Holds a unit's name, level and cap, experience values, limit counts, closeness, four character
/// stats and four equip values.
/// </summary>
public class UnitData
{
	public string name;
	public int level;
	public int maxLevel;
	public int Exp;
	public int nextExp;
	public int limitCount;
	public int limitMax;
	public int closeness;
	public int charaHp;
	public int charaAttack;
	public int charaDeffence;
	public int charaMove;
	public int equipA;
	public int equipB;
	public int equipC;
	public int equipD;
}
