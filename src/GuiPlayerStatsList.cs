/*
 * Rebuilds a table of localized player statistics each time it is enabled. FillTable clears the
 * table's children and adds one row per stat from PlayerStats.Instance. AddStatEntry instantiates
 * the row prefab, initializes its GuiPlayerStatsEntry with the label and value, and parents it
 * under the table. A missing table, prefab or PlayerStats leaves fewer rows or none.
 */
using UnityEngine;
using I2.Loc;

/// <summary>
/// Gui player stats list.
/// </summary>
public class GuiPlayerStatsList : MonoBehaviour
{
    //==================================================================
    #region FIELDS
    //==================================================================
    #region public
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #region private
    //==================================================================

    /// <summary>
    /// The table.
    /// </summary>
    [SerializeField]
    private GameObject table;



    /// <summary>
    /// The player stat entry prefab.
    /// </summary>
    [SerializeField]
    private GameObject PlayerStatEntryPrefab;

    //==================================================================
    #endregion
    //==================================================================
    #region protected      
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #endregion
    //==================================================================
    #region PROPERTIES
    //==================================================================
    #region public
    //==================================================================



    //==================================================================
    #endregion

    //==================================================================
    #region private
    //================================================================== 



    //==================================================================
    #endregion

    //==================================================================
    #region protected  
    //================================================================== 



    //==================================================================
    #endregion
    //==================================================================
    #endregion
    //==================================================================
    #region METHODS
    //==================================================================
    #region public
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #region private
    //==================================================================

    /// <summary>
    /// Called when [enable].
    /// </summary>
    private void OnEnable()
    {
        // Runs on every enable, so the table shows the stats as of the moment the panel opens.
        FillTable();
    }

    /// <summary>
    /// Fills the table.
    /// </summary>
    private void FillTable()
    {
        // Without a table there is nothing to clear or fill.
        if (this.table == null)
            return;

        // Clearing first keeps repeated enables from stacking duplicate rows.
        Helpers.ClearSlot(this.table);

        // Checked after clearing, so with no PlayerStats the table is left empty instead of
        // showing old rows.
        if (PlayerStats.Instance == null)
            return;

        // Rows appear in call order. Each first argument is both the localization key and the
        // fallback label.
        this.AddStatEntry("Army.BattleVictories", PlayerStats.Instance.BattleVictories);
        this.AddStatEntry("Army.EnemiesAnnihilated", PlayerStats.Instance.EnemiesAnnihilated);
        this.AddStatEntry("Army.OwnArmyAnnihilated", PlayerStats.Instance.OwnArmyAnnihilated);
        this.AddStatEntry("Army.TreasuresConquered", PlayerStats.Instance.TreasuresConquered);


    }

    /// <summary>
    /// Adds the stat entry.
    /// </summary>
    /// <param name="locaKey">Localization key.</param>
    /// <param name="value">Value.</param>
    private void AddStatEntry(string locaKey, uint value)
    {
        // Without a prefab, every row is skipped without notice.
        if (this.PlayerStatEntryPrefab == null)
            return;

        string text = ScriptLocalization.Get(locaKey);
        // If localization returns null or empty, the raw key is shown, for example
        // 'Army.BattleVictories'.
        if (string.IsNullOrEmpty(text))
            text = locaKey;

        // Spawned at the table's world position with this object's rotation, then reparented
        // below.
        GameObject go = Instantiate(this.PlayerStatEntryPrefab, this.table.transform.position, base.gameObject.transform.rotation) as GameObject;
        GuiPlayerStatsEntry scriptGuiPlayerStatEntry = go.GetComponent<GuiPlayerStatsEntry>();
        if (scriptGuiPlayerStatEntry != null)
        {
            scriptGuiPlayerStatEntry.Init(text, value);
            // SetParent keeps the world transform by default, which can alter the local scale, so
            // the scale is reset to one next.
            go.transform.SetParent(this.table.transform);
            go.transform.localScale = Vector3.one;
        }
        else
        {
            // A prefab without GuiPlayerStatsEntry cannot show a stat, so the copy is removed
            // instead of left as an empty row.
            Destroy(go);
        }
    }

    //==================================================================
    #endregion
    //==================================================================
    #region protected
    //==================================================================



    //==================================================================
    #endregion
    //==================================================================
    #endregion
    //==================================================================
}
