/// <summary>
/// Holds a guardian's name, stats with plus values, two skills, limit and level caps, experience
/// and lock flag; it has no behaviour.
/// </summary>
public class SampleGuardian
{
	public string guardianName;

	public int reality;

	public int type;

	public int hp;

	public int hpPlus;

	public int atk;

	public int atkPlus;

	public int def;

	public int defPlus;

	public long nextLevelExp;

	public string skillName;

	public int skillLevel;

	public string skillExplain;

	public string skillName2;

	public int skillLevel2;

	public string skillExplain2;

	public int limit;

	public int limitMax;

	public int lv;

	public int lvMax;

	public bool isLock;

	public long nowExp;
}
