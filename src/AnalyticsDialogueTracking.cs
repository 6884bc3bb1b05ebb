/*
 * Sends analytics events when tracked Dialogue System variables change. On enable in playtest or
 * demo builds, it picks a set of watched variables for the current campaign and registers one Lua
 * observer per variable. Each observer fires at the end of a conversation. Its handler fills the
 * shared parameters dictionary and posts an event named after the variable through
 * AnalyticsManager.SendCustom. On disable, the same observers are removed.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers;
using PixelCrushers.DialogueSystem;

public class AnalyticsDialogueTracking : MonoBehaviour
{
    /// <summary>
    /// Maps each watched Lua expression to its observer entry. The handlers look entries up by
    /// luaWatchItem.luaExpression, so each key must match that text exactly. The key is "return "
    /// followed by the entry's DatabaseKey. The field is null when the campaign tracks nothing.
    /// </summary>
    private Dictionary<string, VariableObserverValue> keyValuePairs = new Dictionary<string, VariableObserverValue>();

    /// <summary>
    /// Pairs the variable name, which is also the analytics event name, with the exact delegate
    /// instance registered for it. Keeping that instance is what lets OnDisable remove the same
    /// observer later.
    /// </summary>
    public class VariableObserverValue
    {
        public string key;
        public LuaChangedDelegate changeHandler;

        private const string PREFIX = "Variable['";

        private const string POSTFIX = "']";

        public VariableObserverValue(string variableKey, LuaChangedDelegate handler)
        {
            key = variableKey;
            changeHandler = handler;
        }

        /// <summary>
        /// Builds the Lua variable reference. For example, the key GameState.CurrentDay gives
        /// Variable['GameState.CurrentDay'].
        /// </summary>
        public string DatabaseKey { get { return string.Format("{0}{1}{2}", PREFIX, key, POSTFIX); } }
    }

    /// <summary>
    /// Trackers are registered only in playtest or demo builds.
    /// </summary>
    private void OnEnable()
    {
        if (BuildManager.PLAYTEST_OR_DEMO_BUILD)
        {
            if (DialogueManager.HasInstance && DialogueManager.Instance.isInitialized)
            {
                AddVariableTrackers();
            }
            else
            {
                AddVariableTrackers();
            }
        }
    }

    private void OnDisable()
    {
        // The null check covers campaigns that track nothing. Removal is attempted only while the
        // dialogue manager exists and is initialized.
        if (keyValuePairs != null && DialogueManager.HasInstance && DialogueManager.Instance.isInitialized)
        {
            // Removes only the Lua observers this component added.
            foreach (var keyPair in keyValuePairs)
            {
                // Uses the same expression, frequency and delegate instance as the add, so the
                // removal matches the registration.
                DialogueManager.RemoveLuaObserver(keyPair.Value.DatabaseKey, LuaWatchFrequency.EndOfConversation, keyPair.Value.changeHandler);
            }
        }
    }

    private void AddVariableTrackers()
    {
        // Empties the previous dictionary before the switch replaces or nulls the field.
        keyValuePairs?.Clear();

        switch (GameManager.CurrentCampaign)
        {
            case Campaign.Classic:
                // Classic tracks eleven variables. Eight are numbers routed to
                // OnUpdateVariableNumber, and three are flags routed to OnUpdateVariableBool.
                keyValuePairs = new Dictionary<string, VariableObserverValue>
                {
                    { "return Variable['KayEvans.Friendship']", new VariableObserverValue("KayEvans.Friendship", new LuaChangedDelegate(OnUpdateVariableNumber)) },
                    { "return Variable['RobertHarris.Romance']", new VariableObserverValue("RobertHarris.Romance", new LuaChangedDelegate(OnUpdateVariableNumber))},
                    { "return Variable['AngieEastman.Romance']", new VariableObserverValue("AngieEastman.Romance", new LuaChangedDelegate(OnUpdateVariableNumber))},
                    { "return Variable['GameState.CurrentDay']", new VariableObserverValue("GameState.CurrentDay", new LuaChangedDelegate(OnUpdateVariableNumber))},
                    { "return Variable['MeredithWeiss.BookChaptersRead']", new VariableObserverValue("MeredithWeiss.BookChaptersRead", new LuaChangedDelegate(OnUpdateVariableNumber))},
                    { "return Variable['AngieEastman.WatchPostmanMovie']", new VariableObserverValue("AngieEastman.WatchPostmanMovie", new LuaChangedDelegate(OnUpdateVariableNumber))},
                    { "return Variable['RobertHarris.MeetingAboutPaperwork']", new VariableObserverValue("RobertHarris.MeetingAboutPaperwork", new LuaChangedDelegate(OnUpdateVariableNumber))},
                    { "return Variable['MeredithWeiss.BonAppetitEpisodesWatched']", new VariableObserverValue("MeredithWeiss.BonAppetitEpisodesWatched", new LuaChangedDelegate(OnUpdateVariableNumber))},
                    { "return Variable['MildredJenkins.AgreedToCatQuest']", new VariableObserverValue("MildredJenkins.AgreedToCatQuest", new LuaChangedDelegate(OnUpdateVariableBool))},
                    { "return Variable['AngieEastman.AgreedToPlanMeeting']", new VariableObserverValue("AngieEastman.AgreedToPlanMeeting", new LuaChangedDelegate(OnUpdateVariableBool))},
                    { "return Variable['AngieEastman.AgreedToDeliverMovieBoxes']", new VariableObserverValue("AngieEastman.AgreedToDeliverMovieBoxes", new LuaChangedDelegate(OnUpdateVariableBool))},
                };
                break;
            case Campaign.SeasonsGreetings:
                keyValuePairs = null;
                break;
            default:
                keyValuePairs = null;
                break;
        }

        // With no list, no observers are added, and OnDisable later skips its loop.
        if (keyValuePairs == null) return;

        foreach (var keyPair in keyValuePairs)
        {
            AddObserver(keyPair.Value);
        }
    }

    private void AddObserver(VariableObserverValue observer)
    {
        // Registers the expression so the Dialogue System checks it at the end of conversations
        // and calls the handler when its result changes.
        DialogueManager.AddLuaObserver(observer.DatabaseKey, LuaWatchFrequency.EndOfConversation, observer.changeHandler);
    }

    private void RemoveVariableTrackers()
    {
        // Clears every observer on the dialogue manager, not only the ones this component added as
        // in OnDisable.
        DialogueManager.RemoveAllObservers();
    }

    /// <summary>
    /// Posts the new numeric value under the variable's name. For example, if GameState.CurrentDay
    /// becomes 3, the event GameState.CurrentDay is sent with value 3, the current game day and the
    /// real time since startup. The log is written only in the editor.
    /// </summary>
    private void OnUpdateVariableNumber(LuaWatchItem luaWatchItem, Lua.Result newValue)
    {
        UpdateValues(newValue.AsInt);
        if (Application.isEditor)
        {
            Debug.Log("Expression: " + luaWatchItem.luaExpression + ", result: " + newValue.AsInt + ", posting: " + keyValuePairs[luaWatchItem.luaExpression].key);
        }
        AnalyticsManager.SendCustom(keyValuePairs[luaWatchItem.luaExpression].key, parameters);
    }

    /// <summary>
    /// Same flow as the numeric handler, but the value is stored as a bool.
    /// </summary>
    private void OnUpdateVariableBool(LuaWatchItem luaWatchItem, Lua.Result newValue)
    {   
        UpdateValues(newValue.AsBool);
        if (Application.isEditor)
        {
            Debug.Log("Expression: " + luaWatchItem.luaExpression + ", result: " + newValue.AsInt + ", posting: " + keyValuePairs[luaWatchItem.luaExpression].key);
        }
        AnalyticsManager.SendCustom(keyValuePairs[luaWatchItem.luaExpression].key, parameters);
    }

    /// <summary>
    /// Static buffer shared by every instance and refilled right before each send. It is separate
    /// from AnalyticsManager's own buffer.
    /// </summary>
    private static Dictionary<string, object> parameters = new Dictionary<string, object>();
    private void UpdateValues(int newValue)
    {
        // Clear is required because Dictionary.Add throws if a key such as "value" is already
        // present.
        parameters.Clear();
        parameters.Add("value", newValue);
        parameters.Add("day", TimeManager.Instance.Timer.GameTime.Day);
        parameters.Add("time_elapsed", Time.realtimeSinceStartup);
    }

    private void UpdateValues(bool newValue)
    {
        parameters.Clear();
        parameters.Add("value", newValue);
        parameters.Add("day", TimeManager.Instance.Timer.GameTime.Day);
        parameters.Add("time_elapsed", Time.realtimeSinceStartup);
    }
}
