/*
 * Collects what a save holds: vehicle, player and camera transforms, the active interior and
 * camera priority, and camera orbit angles. It also holds delivery, dialogue and tutorial data, a
 * world-transition object name and an arcade highscore string. Each setter replaces one part. The
 * small serializable classes below carry the nested data and turn Unity transforms into plain
 * float fields.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class GameData
{
    public bool IsInVehicle;

    //Validation points
    public PersistentTransform VehicleTransform;
    public PersistentTransform PlayerTransform;
    public PersistentTransform CameraTransform;
    public string InteriorName;
    public bool IsIndoors;
    public int CameraPriority;

    //Serialized objects
    public DeliveryData DeliveryData;
    public DialogueSaveData DialogueSaveData;
    public TutorialData TutorialData;

    #region Camera details:

    public float VehicleOrbitX;
    public float VehicleOrbitY;
    public float PlayerOrbitX;
    public float PlayerOrbitY;

    #endregion

    /// <summary>
    /// Holds the name of a scene object that GetWorldTransitionObject looks up; null or empty means
    /// none.
    /// </summary>
    public string WorldTransition;

    public string ArcadeHighscore;

    #region 'Set Data' methods:

    public void SetData(string data)
    {
        WorldTransition = data;
    }

    /// <summary>
    /// GameObject.Find returns null when no active object has that name. Callers therefore get null
    /// both when no name is stored and when the object isn't found.
    /// </summary>
    public GameObject GetWorldTransitionObject()
    {
        if (string.IsNullOrEmpty(WorldTransition))
        {
            return null;
        }

        GameObject transitionObject = GameObject.Find(WorldTransition);
        return transitionObject;
    }

    public void SetHighscoreData(string data)
    {
        ArcadeHighscore = data;
    }

    public void SetVehicleData(PersistentTransform data)
    {
        VehicleTransform = data;
    }
    public void SetPlayerData(PersistentTransform data)
    {
        PlayerTransform = data;
    }

    /// <summary>
    /// SetActiveInterior and SetCameraData both write CameraPriority, so whichever runs last
    /// decides the saved value.
    /// </summary>
    public void SetActiveInterior(string name, int cameraPriority)
    {
        InteriorName = name;
        CameraPriority = cameraPriority;
    }

    public void SetCameraData(PersistentTransform data, float vehicleX, float vehicleY, float playerX, float playerY, int priority)
    {
        CameraTransform = data;
        VehicleOrbitX = vehicleX;
        VehicleOrbitY = vehicleY;
        PlayerOrbitX = playerX;
        PlayerOrbitY = playerY;
        CameraPriority = priority;
    }

    /// <summary>
    /// Stores the reference and copies each active quest's Date.Day into its Day field; for
    /// example, a quest dated the 14th gets Day 14. An empty quest list leaves nothing to copy.
    /// </summary>
    public void SetData(DeliveryData data)
    {
        DeliveryData = data;
        for (int i = 0; i < DeliveryData.ActiveQuests.Count; i++)
        {
            DeliveryData.ActiveQuests[i].Day = DeliveryData.ActiveQuests[i].Date.Day;
        }
    }

    public void SetData(DialogueSaveData data)
    {
        DialogueSaveData = data;
    }

    public void SetTutorialData(TutorialData data)
    {
        TutorialData = data;
    }

    #endregion
}

[Serializable]
public class DeliveryData : IPersistentData
{
    public List<Mail> MailInTruck = new List<Mail>();
    public List<Mail> MailInventory = new List<Mail>();
    public List<Mail> MailDelivered = new List<Mail>();
    public List<Mail> AddressesMailToDeliver = new List<Mail>();
    public List<Mail> Deliveries = new List<Mail>();
    public List<Quest> ActiveQuests = new List<Quest>();
}

[Serializable]
public class TutorialData : IPersistentData
{
    public bool completedTutorial;
    public int order;
}

[Serializable]
public class PersistentTransform : IPersistentData
{
    public SerializedVector3 Position;
    public SerializedVector3 Rotation;
    public SerializedVector3 Scale;
    public bool IsPlayer;

    /// <summary>
    /// Fills all three vectors with zeros, so none is null. Scale therefore starts at 0, not 1.
    /// </summary>
    public PersistentTransform()
    {
        Position = new SerializedVector3();
        Rotation = new SerializedVector3();
        Scale = new SerializedVector3();
    }

    public PersistentTransform(Vector3 position, Vector3 rotation, Vector3 scale, bool player = false)
    {
        Position = (SerializedVector3)position;
        Rotation = (SerializedVector3)rotation;
        Scale = (SerializedVector3)scale;
        IsPlayer = player;
    }

    /// <summary>
    /// Takes the world position, the world rotation as Euler angles and the local scale, and always
    /// sets IsPlayer to false.
    /// </summary>
    public static explicit operator PersistentTransform(Transform classA)
    {
        return new PersistentTransform(classA.position, classA.rotation.eulerAngles, classA.localScale, false);
    }
}

[Serializable]
public class DialogueSaveData : IPersistentData
{
    /// <summary>
    /// Starts as an empty string, so a default-constructed instance never has null Data.
    /// </summary>
    public string Data = string.Empty;

    public DialogueSaveData()
    {

    }

    public DialogueSaveData(string data)
    {
        Data = data;
    }
}
