/*
 * Static relay between gameplay code and analytics listeners. Callers pass the current day to an
 * Invoke method, which runs whatever handlers are subscribed to the matching delegate. With no
 * subscribers, the null-conditional call does nothing.
 */
using UnityEngine;

public class AnalyticsEventDispatcher : MonoBehaviour
{
    /// <summary>
    /// The delegates are static, so subscriptions outlive any scene and must be removed by the
    /// subscriber.
    /// </summary>
    public static OnStartDay startDayDelegate;
    public static OnBackToMenu backToMenuDelegate;
    public static OnUseAutopilot autopilotDelegate;
    public static OnUseFastTravel fastTravelDelegate;
    public static OnSaveGame saveGameDelegate;

    public static void InvokeStartDay(int day) => startDayDelegate?.Invoke(day);
    public delegate void OnStartDay(int day);

    /// <summary>
    /// Despite its name, this raises the back-to-menu delegate.
    /// </summary>
    public static void InvokeEndGame(int day) => backToMenuDelegate?.Invoke(day);
    public delegate void OnBackToMenu(int day);

    public static void InvokeAutopilot(int day) => autopilotDelegate?.Invoke(day);
    public delegate void OnUseAutopilot(int day);

    public static void InvokeFastTravel(int day) => fastTravelDelegate?.Invoke(day);
    public delegate void OnUseFastTravel(int day);

    public static void InvokeSaveGame(int day) => saveGameDelegate?.Invoke(day);
    public delegate void OnSaveGame(int day);
}
