/*
 * Attaches pooled prop objects to character bones at the request of dialogue Lua. On enable it
 * installs itself as the CharacterManager's object manager, registers four Lua functions and warms
 * a pool for every item prefab; disabling unregisters those functions. Characters are found by
 * GameObject name and items by objectName. Attaching spawns an object from the pool and parents it
 * to a CharacterObjectHolder bone. Removing unparents and deactivates it, moves it into the
 * campaign's WorldMain scene, releases it to the pool and clears the bone's slot.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using ObjectPooling;
using PixelCrushers;

namespace Lake
{
    [System.Serializable]
    public class CharacterObjectManager : MonoBehaviour
    {
        public List<Character> Characters = new List<Character>();
        public List<CharacterObject> ItemPrefabs = new List<CharacterObject>();

        private void OnEnable()
        {
            Lanmevia.Singleton<CharacterManager>.Instance.ObjectManager = this;
            RegisterLuaFunctions();

            foreach (CharacterObject item in ItemPrefabs)
                ObjectPoolManager.StaticWarmPool(item.gameObject);
        }

        private void OnDisable()
        {
            UnregisterLuaFunctions();
        }

        public void AddCharacter(Character character)
        {
            if (Characters != null && character != null)
                if (!Characters.Contains(character))
                    Characters.Add(character);
        }

        void RegisterLuaFunctions()
        {
            Lua.RegisterFunction("AddObjectToCharacter", this,
                SymbolExtensions.GetMethodInfo(() => AddObjectToCharacter(string.Empty, string.Empty, 0)));
            Lua.RegisterFunction("RemoveObjectFromCharacter", this,
                SymbolExtensions.GetMethodInfo(() => RemoveObjectFromCharacter(string.Empty, string.Empty)));
            Lua.RegisterFunction("RemoveAllObjectsFromCharacter", this,
                SymbolExtensions.GetMethodInfo(() => RemoveAllObjectsFromCharacter(string.Empty)));
            Lua.RegisterFunction("RemoveAllObjects", this, SymbolExtensions.GetMethodInfo(() => RemoveAllObjects()));
        }

        private void UnregisterLuaFunctions()
        {
            Lua.UnregisterFunction("AddObjectToCharacter");
            Lua.UnregisterFunction("RemoveObjectFromCharacter");
            Lua.UnregisterFunction("RemoveAllObjectsFromCharacter");
            Lua.UnregisterFunction("RemoveAllObjects");
        }

        /// <summary>
        /// Clears every bone of the named character. A destroyed character still in the list throws
        /// MissingReferenceException; that exception is caught and logged instead of escaping into
        /// the Lua call.
        /// </summary>
        public void RemoveAllObjectsFromCharacter(string characterName)
        {
            try
            {
                Character Character = Characters.Find(x => x.name == characterName);
                if (Character != null && Character != null)
                    foreach (var thisBone in Character.bones)
                        RemoveObject(thisBone);
                else
                    Debug.LogError("Could not find character: " + characterName, gameObject);
            }
            catch (MissingReferenceException e)
            {
                Debug.LogError(characterName + e);
            }
        }

        private void RemoveAllObjects()
        {
            foreach (Character Character in Characters)
                foreach (CharacterObjectHolder BoneDefinition in Character.bones) RemoveObject(BoneDefinition);
        }

        /// <summary>
        /// An empty bone is left alone. Unparenting comes before MoveGameObjectToScene because
        /// Unity moves only root objects between scenes.
        /// </summary>
        private void RemoveObject(CharacterObjectHolder bone)
        {
            var characterObject = bone.Object;
            if (characterObject != null)
            {
                characterObject.transform.SetParent(null);
                characterObject.gameObject.SetActive(false);
                var targetSceneToMoveTo = LakeExtensions.GetSceneNameCampaign("WorldMain",
                    GameManager.CurrentCampaign); //"WorldMain"
                SceneManager.MoveGameObjectToScene(characterObject.gameObject, SceneManager.GetSceneByName(targetSceneToMoveTo));
                ObjectPoolManager.StaticReleaseObject(characterObject.gameObject);
                bone.Object = null;
            }
        }

        /// <summary>
        /// Returns the first character whose Unity object name equals the argument, or null after
        /// logging.
        /// </summary>
        Character GetCharacter(string name)
        {
            Character character = Characters.Find(x => x.name == name);
            if (character == null)
                Debug.LogError("Character " + name + " not found, please ensure it has been added to the manager already.", gameObject);
            return character;
        }

        /// <summary>
        /// Resolves the character by name, then delegates to the overload below. In the Seasons
        /// Greetings campaign, a missing "Thomas Weiss" is taken from the player controller's
        /// Character component and registered through the CharacterManager's ObjectManager before
        /// receiving the object. Other misses end after GetCharacter's log.
        /// </summary>
        public void AddObjectToCharacter(string objectName, string characterName, double boneIndex = 0)
        {
            var temp = GetCharacter(characterName);
            if (temp)
            {
                AddObjectToCharacter(objectName, temp, boneIndex);
            }
            else if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
            {
                if (temp == null && characterName == "Thomas Weiss")
                {
                    temp = Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.transform.GetComponent<Character>();
                    if (temp != null)
                    {
                        Lanmevia.Singleton<CharacterManager>.Instance.ObjectManager.AddCharacter(temp);
                        AddObjectToCharacter(objectName, temp, boneIndex);
                    }
                }
            }
        }

        /// <summary>
        /// The object is spawned before a bone is chosen, so every failure path after the spawn
        /// must release it. The rename to objectName is what RemoveObjectFromCharacter later
        /// matches.
        /// </summary>
        public void AddObjectToCharacter(string objectName, Character character, double boneIndex)
        {
            CharacterObject prefab = ItemPrefabs.Find(x => x.objectName == objectName);
            if (prefab != null)
            {
                GameObject obj = ObjectPoolManager.StaticSpawnObject(prefab.gameObject);
                CharacterObject characterObject = obj.GetComponent<CharacterObject>();
                obj.name = characterObject.objectName;
                // Lua passes numbers as doubles, and Convert.ToInt32 rounds halves to even, so 1.5
                // becomes 2 and 2.5 also becomes 2. An index outside 0 to bones.Count - 1 releases
                // the spawned object and aborts.
                int index = System.Convert.ToInt32(boneIndex);
                CharacterObjectHolder bone = null;
                if (index >= 0 && index < character.bones.Count) //Indexes may not correspond, must try to determine the proper bone
                    bone = character.bones[index];
                if (bone == null)
                {
                    Debug.LogError("Bone index " + index + " is out of range for character " + character.name);
                    ObjectPoolManager.StaticReleaseObject(obj);
                    return;
                }
                characterObject.transform.parent = bone.transform;
                characterObject.transform.localPosition = Vector3.zero;
                characterObject.transform.localRotation = Quaternion.identity;
                // The new object is already parented here, but RemoveObject touches only
                // bone.Object, so the old item goes back to the pool and the slot then takes the
                // new one.
                if (bone.Object != null)
                {
                    Debug.Log("Attaching object to already occupied bone, warning: you risk being unable to detach object if left unresolved. Disabling previous item");
                    RemoveObject(bone);
                }

                bone.Object = characterObject;
                characterObject.gameObject.SetActive(true);
            }
            else
                Debug.LogError("Unable to find object " + objectName);
        }

        /// <summary>
        /// Scans every bone and clears each one whose object name matches, so copies on several
        /// bones are all removed. A missing character returns after GetCharacter logs.
        /// </summary>
        public void RemoveObjectFromCharacter(string objectName, string characterName)
        {
            Character character = GetCharacter(characterName);
            if (character)
                foreach (CharacterObjectHolder characterObjectHolder in character.bones)
                    if (characterObjectHolder.Object != null && characterObjectHolder.Object.name == objectName)
                    {
                        Component component = characterObjectHolder.Object;
                        component.transform.SetParent(null);
                        component.gameObject.SetActive(false);
                        var targetSceneToMoveTo =
                            LakeExtensions.GetSceneNameCampaign("WorldMain", GameManager.CurrentCampaign); //"WorldMain"
                        SceneManager.MoveGameObjectToScene(component.gameObject, SceneManager.GetSceneByName(targetSceneToMoveTo));
                        ObjectPoolManager.StaticReleaseObject(component.gameObject);
                        characterObjectHolder.Object = null;
                    }
        }
    }
}
