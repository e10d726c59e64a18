/*
 * Describes shop items and turns a purchased item into a reward bundle by parsing its description
 * text. IabResult reads the description as a run of "<amount> <keyword>" pairs.
 * ExtractContentFromDescription asks ExtractItemInfoFromDescription once per keyword and stores
 * either the first amount or every amount found. InappStatistic holds purchase totals and converts
 * them to and from a JSONObject with the keys Gold, Rubies and Money.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A shop entry whose Description holds the rewards that IabResult parses, so its wording must
/// follow the "&lt;amount&gt; &lt;keyword&gt;" pattern.
/// </summary>
[Serializable]
public class IABItem
{
	public string ProductID;
	
	public Enums.IABCategory IabCategory;
	
	public string Title;
	
	[TextArea(3, 10)]
	public string Description;
	
	public float Price;

	public string Type;

	public string Currency;

	public Sprite ShopIcon;

	public int Position;
	
	public bool CenterSprite;

	public Enums.IabItemTag Tag;

	public int Bonus;

	public bool AdFree;
}

[Serializable]
public class IabResult
{
	public string ProductId;

	public Enums.IABCategory IabCategory;
	
	public int Gold;

	public int Rubies;

	public List<int> Potions = new List<int>();

	public int Legions;

	public int LegionLimit;

	public List<int> HeroIds = new List<int>();

	public List<string> Packs = new List<string>();

	public int XP;

	public bool AdFree;

	/// <summary>
	/// Copies ProductID and AdFree from the item. Other reward fields come only from parsing the
	/// Description.
	/// </summary>
	public IabResult(IABItem iabItem)
	{
		this.ProductId = iabItem.ProductID;
		// The category comes from the product ID lookup, not from the item's own IabCategory
		// field.
		this.IabCategory = IABController.GetProductIDCategory(iabItem.ProductID);
		this.ExtractContentFromDescription(iabItem.Description);
		this.AdFree = iabItem.AdFree;
	}

	/// <summary>
	/// Leaves every amount at zero and every list empty.
	/// </summary>
	public IabResult()
	{
		
	}

	/// <summary>
	/// Extracts the content from description.
	/// </summary>
	/// <param name="description">Description.</param>
	private void ExtractContentFromDescription(string description)
	{
		// Single-value rewards use only the first match. For example, "100 Gold, 5 Rubies" gives
		// Gold 100 and Rubies 5. If the amount is not numeric, int.TryParse writes 0 into the
		// field.
		List<string> goldContent = ExtractItemInfoFromDescription(description, "Gold");
		if (goldContent.Count>0)
		{
			int.TryParse(goldContent[0], out this.Gold);
		}

		List<string> rubiesContent = ExtractItemInfoFromDescription(description, "Rubies");
		if(rubiesContent.Count>0)
		{
			int.TryParse(rubiesContent[0], out this.Rubies);
		}

		List<string> legionsContent = ExtractItemInfoFromDescription(description, "Legions");
		if (legionsContent.Count>0)
		{
			int.TryParse(legionsContent[0], out this.Legions);
		}

		// Keywords match exactly and are case-sensitive, so "Legionlimit" and "Legions" never
		// match each other.
		List<string> legionLimitContent = ExtractItemInfoFromDescription(description, "Legionlimit");
		if (legionLimitContent.Count>0)
		{
			int.TryParse(legionLimitContent[0], out this.LegionLimit);
		}

		List<string> xpContent = ExtractItemInfoFromDescription(description, "XP");
		if (xpContent.Count > 0)
		{
			int.TryParse(xpContent[0], out this.XP);
		}

		// List rewards collect every occurrence, and tokens that do not parse are skipped. For
		// example, "3 Potion, 7 Potion" gives Potions [3, 7].
		List<string> potions = ExtractItemInfoFromDescription(description, "Potion");
		if(potions.Count > 0)
		{
			foreach (string potion in potions)
			{
				int potionId;
				if(int.TryParse(potion, out potionId))
				{
					this.Potions.Add(potionId);
				}
			}
		}

		List<string> heroIDs = ExtractItemInfoFromDescription(description, "Hero");
		if (heroIDs.Count > 0)
		{
			foreach (string heroId in heroIDs)
			{
				int id;
				if (int.TryParse(heroId, out id))
				{
					this.HeroIds.Add(id);
				}
			}
		}

		// Pack values are kept as raw strings with no parsing.
		List<string> packs = ExtractItemInfoFromDescription(description, "Pack");
		if (packs.Count > 0)
		{
			foreach (string pack in packs)
			{
				this.Packs.Add(pack);
			}
		}
	}

	/// <summary>
	/// Extracts the item info from description.
	/// </summary>
	/// <returns>The item info from description.</returns>
	/// <param name="description">Description.</param>
	/// <param name="type">Type.</param>
	static List<string> ExtractItemInfoFromDescription(string description, string type)
	{
		// Empty entries are kept. So "100 Gold, 5 Rubies" splits to ["100", "Gold", "", "5",
		// "Rubies"], and an amount must sit right before its keyword with one space between them.
		string[] split = description.Split(new string[] {" ", ","}, StringSplitOptions.None);
		List<string> info = new List<string>();

		if(split.Length<1)
		{
			DebugController.LogWarning("Unable to extract '"+type+"' from description '"+description+"'! use ''<amout> <infoTyp>'' and separate with comma!");
			return info;
		}

		if(!split.Contains(type))
		{
			return info;
		}

		for(int i=0; i<split.Length;i++)
		{
			if(split[i].Equals(type))
			{
				// A keyword in the first position has no preceding token and is ignored.
				if (i - 1 > -1)
				{
					string num = split[i - 1];
					info.Add(num);
				}
			}
		}

		return info;
	}
}

class InappStatistic
{
	public int GoldPurchased;
	public int RubiesPruchased;
	public float OverallMoneyInEuroSpend;

	/// <summary>
	/// Builds a temporary instance through Deserialize and copies its three fields into this one.
	/// </summary>
	public InappStatistic(JSONObject data)
	{
		InappStatistic result = Deserialize(data);
		this.GoldPurchased = result.GoldPurchased;
		this.RubiesPruchased = result.RubiesPruchased;
		this.OverallMoneyInEuroSpend = result.OverallMoneyInEuroSpend;
	}

	public InappStatistic()
	{
	}

	/// <summary>
	/// Any field missing from the JSON stays 0. Gold and Rubies are read as numbers and cut to int.
	/// </summary>
	public static InappStatistic Deserialize(JSONObject data)
	{
		InappStatistic stats = new InappStatistic();

		if(data.HasField("Gold"))
		{
			stats.GoldPurchased = (int)data.GetField("Gold").n;
		}

		if(data.HasField("Rubies"))
		{
			stats.RubiesPruchased = (int)data.GetField("Rubies").n;
		}

		if(data.HasField("Money"))
		{
			stats.OverallMoneyInEuroSpend = data.GetField("Money").f;
		}

		return stats;
	}

	/// <summary>
	/// Writes the same three keys that Deserialize reads, so a round trip keeps the values, apart
	/// from the int cut on Gold and Rubies.
	/// </summary>
	public JSONObject Serialize()
	{
		JSONObject serializeObj = new JSONObject();
		serializeObj.AddField("Gold", this.GoldPurchased);
		serializeObj.AddField("Rubies", this.RubiesPruchased);
		serializeObj.AddField("Money", this.OverallMoneyInEuroSpend);
		return serializeObj;
	}

	public override string ToString()
	{
		return "Gold: " + this.GoldPurchased + " | Rubies: " + this.RubiesPruchased + " | Money: " + this.OverallMoneyInEuroSpend + "€";
	}
}
