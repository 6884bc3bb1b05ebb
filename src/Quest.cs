/*
 * Builds a quest record from a Dialogue System item by reading the item's custom fields. On
 * construction it applies today's effects: map icons and quest items for an active quest dated
 * today, or item delivery for a quest that succeeded today. Flags default to false and text to
 * empty when a field is missing or unassigned. A missing or unparseable date falls back to a fixed
 * date and sets HasNullDate. The item is kept so the planner text is looked up in the current
 * language on each read.
 */
using System;
using System.Globalization;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Timeline;
using Random = UnityEngine.Random;

[Serializable]
[SerializeField]
public class Quest
{
    private const string KEY_EVENING_EVENT = "IsEveningEvent";
    private const string KEY_QUEST = "IsQuest";
    private const string KEY_REQUIRED = "IsRequired";
    private const string KEY_SHOW = "IsShownInAgenda";
    private const string KEY_PLANNER_TEXT = "Description";
    private const string KEY_DATE = "Date";
    private const string KEY_OWNER = "Owner";
    private const string KEY_ADDRESS = "Address";
    private const string KEY_ICON = "Icon";
    private const string KEY_ITEM = "Item";
    public string Name;
    public bool IsItem;
    public bool IsEveningEvent;
    public bool IsQuest;
    public bool IsRequired;
    public bool IsShownInAgenda;
    public string Owner;
    public Address Address;
    public string Icon;
    public string Item;
    /// <summary>
    /// Source item kept so PlannerText reflects the language current at each read; stays null when
    /// the quest was built from a null item.
    /// </summary>
    private Item item;
    public DateTime Date;
    public int Day;
    /// <summary>
    /// Set by GetDate when the date field is empty or not in yyyy/MM/dd form. WeekNumber is filled
    /// at the same moment from the current game time.
    /// </summary>
    public bool HasNullDate;
    public int WeekNumber;
    public QuestState State;

    public string PlannerText
    {
        get { return GetTextLocalized(item, KEY_PLANNER_TEXT); }
    }

    /// <summary>
    /// True only for an active, required quest whose Date has the same day-of-month as the game
    /// clock; only the Day fields are compared.
    /// </summary>
    public bool IsRequiredToFinishDay
    {
        get { return State == QuestState.Active && Date.Day == TimeManager.Instance.Timer.GameTime.Day && IsRequired; }
    }

    public bool ShouldShowInAgenda
    {
        get { return IsShownInAgenda && State != QuestState.Unassigned; }
    }

    public bool ShouldMarkAsCompleted
    {
        get { return State == QuestState.Success || State == QuestState.Abandoned || State == QuestState.Failure; }
    }

    /// <summary>
    /// A null item leaves every field at its default and skips the inventory step. The fields are
    /// read first because AddQuestItemToInventory depends on Date, State, Icon, Owner, Address and
    /// Item already being set.
    /// </summary>
    public Quest(Item item)
    {
        if (item == null)
            return;
        this.item = item;

        Name = item.Name;
        IsItem = item.IsItem;
        IsEveningEvent = GetBool(item, KEY_EVENING_EVENT);
        IsQuest = GetBool(item, KEY_QUEST);
        IsRequired = GetBool(item, KEY_REQUIRED);
        IsShownInAgenda = GetBool(item, KEY_SHOW);
        Owner = GetText(item, KEY_OWNER);
        Address = AddressManager.StringToAddress(GetText(item, KEY_ADDRESS));
        Icon = GetText(item, KEY_ICON);
        Item = GetText(item, KEY_ITEM);
        Date = GetDate(item, KEY_DATE);
        State = QuestLog.GetQuestState(item.Name);
        AddQuestItemToInventory();
    }

    /// <summary>
    /// Acts only when Date's day-of-month equals the game clock's. An active quest gets a map icon,
    /// attached to Owner when set and otherwise to Address. Its item is placed for pickup at
    /// Address, or handed straight to the player when there is no Address. A successful quest with
    /// an item instead delivers it, at Address when one is set.
    /// </summary>
    public void AddQuestItemToInventory()
    {
        if (Date.Day == TimeManager.Instance.Timer.GameTime.Day && State == QuestState.Active)
        {
            if (!string.IsNullOrEmpty(Icon))
            {
                if (!string.IsNullOrEmpty(Owner))
                {
                    MapIconManager.Instance.AddQuestIcon(Name, Owner, Icon);
                }
                else if (Address != null)
                {
                    MapIconManager.Instance.AddQuestIcon(Name, Address, Icon);
                }
            }

            if (!string.IsNullOrEmpty(Item))
            {
                if (Address != null)
                {
                    PlayerManager.Instance.PickupQuestItem(Item, Address);
                }
                else
                {
                    PlayerManager.Instance.AddQuestItem(Item);
                }
            }
        }
        else if (Date.Day == TimeManager.Instance.Timer.GameTime.Day &&
                 State == QuestState.Success && !string.IsNullOrEmpty(Item))
        {
            if (Address != null)
                PlayerManager.Instance.DeliverQuestItem(Item, Address);
            else
                PlayerManager.Instance.DeliverQuestItem(Item);
        }
    }


    private bool HasKey(Item item, string key)
    {
        // A field counts only when it both exists and is assigned, so unassigned fields read as
        // empty text or false.
        return item.FieldExists(key) && item.IsFieldAssigned(key);
    }

    private string GetText(Item item, string key)
    {
        if (HasKey(item, key))
        {
            return item.LookupValue(key);
        }

        return String.Empty;
    }

    /// <summary>
    /// Outside the default language and English, a space and Localization.Language are appended to
    /// the key; for example, with "de" the key becomes "Description de". If that localized
    /// description is empty, the untranslated Description field is used instead.
    /// </summary>
    private string GetTextLocalized(Item item, string key)
    {
        if (!Localization.isDefaultLanguage && Localization.language != "en")
        {
            key += " " + Localization.Language;
        }

        var text = GetText(item, key);
        if (key.Contains(KEY_PLANNER_TEXT) && string.IsNullOrEmpty(text))
        {
            text = GetText(item, KEY_PLANNER_TEXT);
        }
        return text;
    }

    private bool GetBool(Item item, string key)
    {
        return HasKey(item, key) && item.LookupBool(key);
    }

    public DateTime GetDateFromItem(Item item)
    {
        return GetDate(item, KEY_DATE);
    }

    /// <summary>
    /// Parses the field exactly as yyyy/MM/dd with the invariant culture. On an empty or malformed
    /// value it records HasNullDate and the current week number on this instance, including when
    /// reached through GetDateFromItem, and returns a fixed fallback date.
    /// </summary>
    private DateTime GetDate(Item item, string key)
    {
        string dateString = GetText(item, key);
        if (!string.IsNullOrEmpty(dateString) && DateTime.TryParseExact(dateString, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
        {
            return date;
        }
        HasNullDate = true;
        WeekNumber = PlayerAgenda.Instance.GetWeekNumber(TimeManager.Instance.Timer.GameTime.GetDateTime());
        return new DateTime(1986, 7, 18);
    }

    /// <summary>
    /// Two quests are equal when their Name values match.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null) return false;

        if (ReferenceEquals(this, obj)) return true;
        
        var _obj = obj as Quest;

        return _obj.Name == this.Name;
    }
}
