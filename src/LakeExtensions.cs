/*
 * Holds static helpers used across the game: campaign-specific scene names, scans of a Dialogue
 * System database for missing translations, and detection of an Xbox or PlayStation controller.
 * Detection goes through Steam Input or InControl, with joystick names as a last resort, and its
 * result picks the button-prompt prefix. English day suffixes and InControl action setup helpers
 * that tag actions with a group are also here.
 */
using System.Collections.Generic;
using Lanmevia;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.SceneManagement;
using InControl;
using System;
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using Steamworks;

public static class LakeExtensions
{
    public static bool IsSplittingScene => false;

    public static bool IsUsingSteamInput = false;

    public enum ControllerType
    {
        Xbox,
        Playstation
    }

    public const string ControllerPrefixPS = "PS-";
    public const string ControllerPrefixXB = "XB-";

    /// <summary>
    /// For example, sceneName "Lake" gives "Lake_" followed by the campaign's description text.
    /// </summary>
    public static string GetSceneNameCampaign(string sceneName, Campaign campaign) => sceneName + "_" + campaign.Description();

    #region Localization

    public struct MissingLocalizationData {
		public string title;
		public string id;
		public string language;
		public string englishText;
	}

	/// <summary>
	/// Uses each entry's "Dialogue Text", falling back to "Menu Text" when it is empty, and skips
	/// entries with neither. A dialogue line counts as missing when the field named by the language
	/// (e.g. "fr") is empty. A menu-only line counts as missing when "Menu Text fr" is empty. Each
	/// miss is recorded with the text that was found.
	/// </summary>
	public static List<MissingLocalizationData> TestTextForLanguage (DialogueDatabase database, string language) {
		var data = new List<MissingLocalizationData>();

		foreach (var conversation in database.conversations) {
			foreach (var entry in conversation.dialogueEntries) {
				var text = Field.LookupValue (entry.fields, "Dialogue Text");
				var found = true;
				if (string.IsNullOrEmpty (text)) {
					found = false;
					text = Field.LookupValue (entry.fields, "Menu Text");
				}
				if (!string.IsNullOrEmpty(text)) {
					var tag = database.GetEntrytag (conversation, entry, EntrytagFormat.VoiceOverFile);
					if (string.IsNullOrEmpty (Field.LookupValue (entry.fields, (found) ? language : "Menu Text " + language))){
						var d = new MissingLocalizationData();
						d.id = entry.id.ToString();
						d.title = conversation.Title;
						d.language = language;
						d.englishText = text;
						data.Add(d);
					}
				}
			}
		}
		return data;
	}

	public static List<MissingLocalizationData> FindQuestsMissingLanguage(DialogueDatabase database) {
		var data = new List<MissingLocalizationData>();
		foreach (var item in database.items) {
			var fields = (item as Asset).fields;
			foreach (var field in fields) {
				if (field.title.StartsWith("Description") && string.IsNullOrEmpty(field.value)) {
					// "Description" alone counts as English, and "Description fr" yields "fr" by
					// dropping the "Description " prefix. The reported text is always the base
					// Description field.
					var language = field.title == "Description" ? "en" : field.title.Substring("Description ".Length);
					var d = new MissingLocalizationData();
					d.id = item.id.ToString();
					d.title = Field.LookupValue(item.fields, "Name");
					d.language = language;
					d.englishText = Field.LookupValue(item.fields, "Description");
					data.Add(d);
				}
			}
		}
		return data;
	}

	public static List<string> FindOtherLanguages (DialogueDatabase database) {
		var data = new List<string>();
		foreach (var conversation in database.conversations) {
			foreach (var entry in conversation.dialogueEntries) {
				foreach (var field in entry.fields) {
					// Titles with a space, such as "Menu Text fr", are excluded so only bare
					// language names remain. The Contains check keeps the list free of duplicates,
					// in first-seen order.
					if (field.type == FieldType.Localization && !data.Contains(field.title) && !field.title.Contains(" ")) data.Add(field.title);
				}
			}
		}
		return data;
	}

    #endregion

    /// <summary>
    /// Counts as enabled when Steam reports any connected controller (polled into a 16-handle
    /// buffer) or a nonzero handle for gamepad index 0.
    /// </summary>
    public static bool IsSteamInputEnabled()
    {
        if (SteamInput.GetConnectedControllers(new InputHandle_t[16]) > 0)
            return true;

        if (SteamInput.GetControllerForGamepadIndex(0).m_InputHandle > 0)
            return true;

        return false;
    }

    public static ControllerType GetControllerType()
    {
        // IsUsingSteamInput is set by GetSteamControllerType. Once a Steam handle has been seen,
        // the Steam path stays chosen until that check finds no handle.
        if (IsSteamInputEnabled() || IsUsingSteamInput)
            return GetSteamControllerType();
        else
            return GetControllerTypeDefault();
    }

    static ControllerType GetControllerTypeDefault()
    {
        // The range checks depend on the ordering of InControl's InputDeviceStyle values.
        // PlayStation5 is tested on its own because the range covers only PlayStation2 through
        // PlayStation4.
        if ((int)InControl.InputManager.ActiveDevice.DeviceStyle >= (int)InputDeviceStyle.PlayStation2 &&
            (int)InControl.InputManager.ActiveDevice.DeviceStyle <= (int)InputDeviceStyle.PlayStation4)
            return ControllerType.Playstation;
        else if (InControl.InputManager.ActiveDevice.DeviceStyle == InputDeviceStyle.PlayStation5)
            return ControllerType.Playstation;
        else if ((int)InControl.InputManager.ActiveDevice.DeviceStyle >= (int)InputDeviceStyle.Xbox360 &&
           (int)InControl.InputManager.ActiveDevice.DeviceStyle <= (int)InputDeviceStyle.XboxSeriesX)
            return ControllerType.Xbox;

        // Reached only for unrecognised styles. The first joystick name containing "xbox" or
        // "playstation", in any case, decides; with no match the result is Xbox.
        var devices = Input.GetJoystickNames();
        foreach (var device in devices)
        {
            if (device.ToLower().Contains("xbox"))
                return ControllerType.Xbox;
            else if (device.ToLower().Contains("playstation"))
                return ControllerType.Playstation;
        }

        return ControllerType.Xbox;
    }

    static ControllerType GetSteamControllerType()
    {
        SteamInput.GetConnectedControllers(new InputHandle_t[16]);
        var handle = SteamInput.GetControllerForGamepadIndex(0);
        InputDigitalActionHandle_t fireHandle = SteamInput.GetDigitalActionHandle("button_a");

        SteamInput.GetDigitalActionData(handle, fireHandle);

        // A zero handle means Steam has no gamepad at index 0, so detection falls back to
        // InControl.
        IsUsingSteamInput = (int)handle.m_InputHandle > 0;

        if (!IsUsingSteamInput)
        {
            return GetControllerTypeDefault();
        }

        var deviceType = SteamInput.GetInputTypeForHandle(handle);
        // Only the PS4 controller type maps to PlayStation here; every other Steam input type is
        // reported as Xbox.
        switch (deviceType)
        {
            case ESteamInputType.k_ESteamInputType_XBox360Controller:
            case ESteamInputType.k_ESteamInputType_XBoxOneController:
                return ControllerType.Xbox;
            case ESteamInputType.k_ESteamInputType_PS4Controller:
                return ControllerType.Playstation;
            default:
                return ControllerType.Xbox;
        }

    }

    public static string GetControllerPrefix()
    {
        if(GetControllerType() == ControllerType.Playstation)
            return ControllerPrefixPS;
        else 
            return ControllerPrefixXB;

    }

    /// <summary>
    /// The teens fall to the default, so 11, 12 and 13 give "th" while 21 gives "st". Values
    /// outside 1 to 31 also give "th".
    /// </summary>
    public static string GetDaySuffix(int day)
    {
        switch (day)
        {
            case 1:
            case 21:
            case 31:
                return "st";
            case 2:
            case 22:
                return "nd";
            case 3:
            case 23:
                return "rd";
            default:
                return "th";
        }
    }

    /// <summary>
    /// SetUserData copies each Description into an action's UserData, and the numeric value becomes
    /// its DisplayIndex. None's description is the text "null", not a null reference.
    /// </summary>
    public enum PlayerActionGroup
    {
        [System.ComponentModel.Description("null")]
        None = 0,
        [System.ComponentModel.Description("Player")]
        Player = 1, 
        [System.ComponentModel.Description("Camera")]
        Camera = 2, 
        [System.ComponentModel.Description("Vehicle")]
        Vehicle = 3, 
        [System.ComponentModel.Description("Inventory")]
        Inventory = 4, 
        [System.ComponentModel.Description("Map")]
        Map = 5, 
        [System.ComponentModel.Description("UI")]
        UI = 6, 
        [System.ComponentModel.Description("Dialogue")]
        Dialogue = 7, 
        [System.ComponentModel.Description("Photo camera")]
        PhotoCamera = 8, 
        [System.ComponentModel.Description("GhostBlasters")]
        Ghostblasters = 9, 
    }


    public static void SetMinRequiredBindings(this PlayerAction action, int amountKeyboard = 1, int amountDevice = 1)
    {
        action.MinBindingKeyboard = amountKeyboard;
        action.MinBindingsDevice = amountDevice;
    }

    public static void SetUserData(this PlayerAction action, PlayerActionGroup index)
    {
        action.UserData = index.Description().ToString();
        action.DisplayIndex = (int)index;
    }

    /// <summary>
    /// Returns true only when both types are mouse or keyboard sources, in any combination, so a
    /// keyboard binding and a mouse binding count as the same family.
    /// </summary>
    public static bool IsMouseOrKeyboard(this BindingSourceType type, BindingSourceType sourceType)
    {
        if(type == sourceType)
            if(type == BindingSourceType.MouseBindingSource || type == BindingSourceType.KeyBindingSource)
                return true;
        if(type == BindingSourceType.MouseBindingSource && sourceType == BindingSourceType.KeyBindingSource)
            return true;
        if(type == BindingSourceType.KeyBindingSource && sourceType == BindingSourceType.MouseBindingSource)
            return true;
        return false;
    }

    public static int GetPlayerPref(string key)
    {
        // -1 marks a missing key, letting callers tell it apart from a stored 0.
        if(!PlayerPrefsWrapper.HasKey(key))
            return -1;
        return PlayerPrefsWrapper.GetInt(key, 0);

    }
}
