/*
 * One condition of a dialogue option, as parallel arrays: entry i checks either switch
 * switchCondition[i] or the amount of item itemId[i] (conditionType[i]) against value[i] with the
 * comparison conditionValue[i]. The condition holds when every entry does.
 */
using System;

[Serializable]
public class TalkCondition
{
	public ConditionType[] conditionType = new ConditionType[0];
	public SwitchValue[] conditionValue = new SwitchValue[0];
	public E_PSwitchs[] switchCondition = new E_PSwitchs[0];
	public int[] itemId = new int[0];
	public int[] value = new int[0];
}
