/*
 * Sets an LODGroup's fade mode to a custom value on the campaign days listed for it, and back to
 * its original mode on all other days. It re-checks on each new day, and again when a game loads
 * or a start of day completes. It subscribes to these events in Start and unsubscribes in
 * OnDestroy.
 */
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(LODGroup))]
public class LODGroupTransitionDayOverride : MonoBehaviour
{
    [SerializeField] private CampaignDependentReference<int[]> daysActiveCampaignDependent = new CampaignDependentReference<int[]>();

    [SerializeField] private LODGroup LODGroup;
    [SerializeField] private LODFadeMode customFadeBehaviour;

    private LODFadeMode defaultFadeBehaviour;

    private void Start()
    {
        if (LODGroup == null)
        {
            LODGroup = GetComponent<LODGroup>();
        }

        // Captured before any change so the other days can restore it.
        defaultFadeBehaviour = LODGroup.fadeMode;
        
        GameTimer.OnNextDay += OnNextDay;
        GameManager.OnGameLoaded += Refresh;
        GameManager.OnStartOfDayComplete += Refresh;

        Refresh();
    }

    public void Refresh()
    {
        // Falls back to day 0 when no timer or game time exists yet.
        var currentDay = 0;
        if (TimeManager.HasInstance && TimeManager.Instance.Timer!=null && TimeManager.Instance.Timer.GameTime!=null)
        {
            currentDay = TimeManager.Instance.Timer.GameTime.Day;
        }
        OnNextDay(currentDay, true);
    }
    
    private void OnNextDay(int day, bool isNormalDay)
    {
        var activeToday = false;

        if (!isNormalDay)
        {
            // For a day that is not normal, the previous day is checked instead, so day 5 is
            // matched against the list as 4.
            day--;
        }
        
        if (!activeToday)
        {
            foreach (var activeDay in daysActiveCampaignDependent.GetValue())
            {
                if (day == activeDay)
                {
                    activeToday = true;
                }
            }
        }
        
        LODGroup.fadeMode = activeToday ? customFadeBehaviour : defaultFadeBehaviour;
    }

    private void OnDestroy()
    {
        GameManager.OnGameLoaded -= Refresh;
        GameTimer.OnNextDay -= OnNextDay;
        GameManager.OnStartOfDayComplete -= Refresh;
    }
}
