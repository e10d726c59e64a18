/*
 * Holds one reward as a RewardType plus a single int. GetRewardItemID and GetRewardValue both
 * return that same int, so its meaning depends on the type. Parse builds a Reward from a JSON
 * object with RewardType and RewardValue fields.
 */
using System;


[Serializable]
public class Reward
{
	public Reward () 
	{
		// The default reward has type None and value 0, which is the same result Parse gives for
		// an empty JSON object.
		this.rewardType = RewardType.None;
		this.rewardValue = 0;
	}

	public Reward( RewardType rewardType, int rewardValue )
	{
		this.rewardType = rewardType;
		this.rewardValue = rewardValue;
	}

	private RewardType rewardType;
	public RewardType RewardType 
	{ 
		get 
		{
			return rewardType;
		}
		set
		{
			this.rewardType = value;
		}
	}

	private int rewardValue;
	public int RewardValue 
	{ 
		get 
		{
			return rewardValue;
		}
		set
		{
			this.rewardValue = value;
		}
	}

	public void SetRewardValue( int value )
	{
		this.rewardValue = value;
	}

    public RewardType GetRewardType()
    {
        return this.RewardType;
	}
	
	public int GetRewardItemID()
	{
		return this.rewardValue;
	}
	
	/// <summary>
	/// this is used for money rewards, so GetRewardValue is the amount of gold ("Silver") you get 
	/// </summary>
	public int GetRewardValue()
	{
		return this.rewardValue;
	}
	
	public string ToRewardString()
	{
		return "Type: " + this.rewardType + " value: " + this.rewardValue;
	}
	
	public static Reward Parse( JSONObject jsonReward )
	{
		string rewardTypeString;
		// A missing RewardType field falls back to the name of RewardType.None.
		jsonReward.GetField( out rewardTypeString, "RewardType", RewardType.None.ToString() );
		
		// Enum.Parse throws an ArgumentException if the stored string is not the name of a
		// RewardType member.
		RewardType rewardType = (RewardType) Enum.Parse( typeof (RewardType), rewardTypeString );
		
		int rewardValue;
		// A missing RewardValue field falls back to 0.
		jsonReward.GetField( out rewardValue, "RewardValue", 0 );
		
		Reward reward = new Reward( rewardType, rewardValue );

		return reward;
	}
}
