/*
 * Debug panel of public actions that change player currencies, levels, upgrades, buffs, tutorial
 * and save state through the game's singletons; outside debug builds it deactivates itself on
 * wake.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayTest : MonoBehaviour {

    [SerializeField]
    private Text masterClientExchangeText;

    void Awake()
    {
        if (!Debug.isDebugBuild)
            ActionHidePlayTest();
    }
    
    public void ActionAddGold()
    {
        Player.Instance.AddReward(new Reward(RewardType.Gold, 5000));
    }

    public void ActionResetGold()
    {
        // Resets gold by removing the nation's full current amount, the same pattern as the ruby
        // reset below.
        Player.Instance.CurrentNation.RemoveGold(Player.Instance.CurrentNation.Gold);
    }

    public void ActionAddRubies()
    {
        Player.Instance.AddReward(new Reward(RewardType.Rubies, 500));
    }

    public void ActionResetRubies()
    {
        Player.Instance.RemoveRubies(Player.Instance.Rubies);
    }

    public void ActionLevelUpNation()
    {
        Player.Instance.TestLevelUpNation();
    }

    public void ActionLevelDownNation()
    {
        Player.Instance.TestLevelDownNation();
    }

    public void ActionLevelUpHero()
    {
        Player.Instance.TestLevelUpHero();
    }

    public void ActionLevelDownHero()
    {
        Player.Instance.TestLevelDownHero();
    }

    public void ActionResetUpgrades()
    {
        UpgradeController.Instance.ResetAllUpgrades();
    }

    public void ActionResetBuffs()
    {
        BuffController.Instance.ResetAllActiveBuffs();
    }

	public void ActionResetTutorial()
	{
		// The step index is zeroed before the tutorial restarts, so it begins again from its first
		// step.
		TutorialController.Instance.CurrentTutorialStep = 0;
		TutorialController.Instance.StartInGameTutorial ();
	}

    public void ActionHidePlayTest()
    {
        this.gameObject.SetActive(false);
    }


    public void ActionOnMasterClientExchange()
    {
        // Flips the network flag and relabels the button with the action the next press will
        // perform.
        if (NetworkController.Instance.UseMasterClientExchange)
        {
            NetworkController.Instance.UseMasterClientExchange = false;
            masterClientExchangeText.text = "Activate MC exchange";
        }
        else
        {
            NetworkController.Instance.UseMasterClientExchange = true;
            masterClientExchangeText.text = "Deactivate MC exchange";
        }
            
    }

    /// <summary>
    /// Save and SyncCloudSave are triggered directly, and no result is shown here.
    /// </summary>
    public void ActionTestCloudSave()
    {
        SaveController.Instance.Save();
    }

    public void ActionTestCloudLoad()
    {
        SaveController.Instance.SyncCloudSave();
    }
}
