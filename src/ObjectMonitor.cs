/*
 * Decides whether this GameObject is shown on the current game day. Start subscribes to the
 * day-change, game-loaded and start-of-day events, hides the object, then calls Refresh, which
 * reads the current day from the TimeManager singleton and runs the same decision as a day change.
 * OnNextDay checks its rules in a fixed priority: AlwaysActive, then the endless-mode override,
 * then a Dialogue System Lua variable, then the configured day lists. OnDestroy removes the three
 * event handlers that Start added.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Serialization;

public class ObjectMonitor : MonoBehaviour
{
    private bool NotAlwaysActive => !AlwaysActive;

    public bool ShowDebug = false;

    public bool AlwaysActive = false;
    

    [SerializeField]
    [Tooltip("Should this object stay enabled on days after being activated?")]
    private bool remainActive = false;
    
    [SerializeField]
    private int activeAfterDay = 0;
    
    [Tooltip("Should we look up in the articy database, or use a predefined array of days?")]
    public bool UseArticyDatabase = false;
    public bool EndlessModeState = true;
    public bool OverrideForEndlessMode = false;
    public bool UseCustomVariable = false;
    
    private bool ShowVariableName()
    {
        return (UseArticyDatabase == true && UseCustomVariable);
    }

    private bool UseDaysActive { get { return UseArticyDatabase == false && NotAlwaysActive && !remainActive; } }

    private bool UseDaysActiveCampaignDependant => UseDaysActive && UseCampaignDependantDaysActive;
    
    [Tooltip("What variable should we look up in the articy database to determine active state?")]
    public string VariableName = "";
    public int[] daysActive = new int[]{1,2,3};
    public CampaignDependentReference<int[]> daysActiveCampaignDependent = new CampaignDependentReference<int[]>();
    public bool UseCampaignDependantDaysActive = false;
    public bool StartOff = false;
    public bool AffectChildren;

    void Start()
    {
        GameTimer.OnNextDay += OnNextDay;
        GameManager.OnGameLoaded += Refresh;
        GameManager.OnStartOfDayComplete += Refresh;
        this.gameObject.SetActive(false);

        Refresh();
    }

    public void Refresh()
    {
        int gameDay = 0;
        // Each link is checked because any of them may be missing. In that case gameDay stays 0,
        // which sends OnNextDay down the Lua-variable path.
        if (Singleton<TimeManager>.HasInstance  && Singleton<TimeManager>.Instance.Timer != null && Singleton<TimeManager>.Instance.Timer.GameTime != null)
        {
            gameDay = Singleton<TimeManager>.Instance.Timer.GameTime.Day;
        }
        // Refresh always passes true, so the day is never shifted back here.
        OnNextDay(gameDay, true);
    }
    void OnNextDay(int day, bool isNormalDay)
        {
        
        // AlwaysActive keeps the object shown whatever the day or variable.
        if(AlwaysActive)
        {
            this.gameObject.SetActive(true);
            return;
        }

        // This only applies while the game is in endless mode. It then bypasses every day and
        // variable rule.
        if (GameManager.EndlessMode && OverrideForEndlessMode)
        {
            this.gameObject.SetActive(EndlessModeState);
            return;
        }
        int dayToUse;
        // A day below 1 also uses the variable, even when UseArticyDatabase is false, so the day
        // lists are only consulted from day 1 upward.
        if (UseArticyDatabase || day < 1)
        {
            string s = string.Empty;
            if (UseCustomVariable)
            {
                s = VariableName;
            }
            else
            {
                // The default variable is derived from the object name. For example, an object
                // named "Post Box" reads "PostBox.Active".
                s = gameObject.name.Replace(" ", string.Empty) + ".Active";
            }
            SetActiveArticy(DialogueLua.GetVariable(s).AsInt);
        }
        else
        {
            
            if (!StartOff)
            {
                if (!isNormalDay)
                {
                    // When the event reports a day that is not a normal day, the previous day's
                    // rules are used. For example, day 4 is matched as day 3.
                    day -= 1;
                }
                // With remainActive set and activeAfterDay 2, any day from 2 onward shows the
                // object without looking at the lists.
                bool triggerActive = remainActive && day >= activeAfterDay;

                if (!triggerActive)
                {
                    if (UseCampaignDependantDaysActive)
                    {
                        for (int i = 0; i < daysActiveCampaignDependent.GetValue().Length; i++)
                        {
                            if (day == daysActiveCampaignDependent.GetValue()[i])
                            { triggerActive = true; }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < daysActive.Length; i++)
                        {
                            if (day == daysActive[i])
                            { triggerActive = true; }
                        }
                    }
                }
                // Only the object itself is toggled here. AffectChildren takes effect only on the
                // variable path.
                this.gameObject.SetActive(triggerActive);
            }
            else
            {
               
                this.gameObject.SetActive(false);
            }
        }
    }
    protected virtual void SetActiveArticy(int value)
    {
        // Any nonzero value shows the object, and 0 hides it.
        this.gameObject.SetActive(value != 0 ? true : false);
        if (AffectChildren)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(value != 0 ? true : false);
            }
        }
    }
    private void OnDestroy()
    {
        GameManager.OnGameLoaded -= Refresh;
        GameTimer.OnNextDay -= OnNextDay;
        GameManager.OnStartOfDayComplete -= Refresh;
    }
}
