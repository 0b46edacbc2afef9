using System;

[Serializable]
public class ItemBoost
{
	public int boostEffective;
	public int boostMaintant;	// the whole duration of the boost.
	public int boostRemaining;
}
