/*
 * Ties an NPC's scene object to dialogue-database state. It registers with the CharacterManager on
 * Start and unregisters on destroy unless the application is quitting or returning to the menu.
 * SetActiveArticy, an override of the ObjectMonitor base, maps a 0–2 integer onto NPC behaviour
 * and object activation. ObserveCondition detects changes in a Lua variable against one cached
 * value. Nested CharacterModelVariant entries group clothing objects by ClothingType, taken from
 * either a plain array or a campaign-dependent one, and null entries are stripped on each enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lake
{
    public class CharacterMonitor : ObjectMonitor
    {
        [SerializeField] public List<CharacterModelVariant> CharacterModelVariants = new List<CharacterModelVariant>();
        public SkinnedMeshRenderer[] SkinnedMeshRendererArray;
        public CampaignDependentReference<Material[]> CampaignDependentClothesArray;

        /// <summary>
        /// Starts at -1, so the first ObserveCondition call reports a change unless the variable
        /// reads -1. One cache serves every condition name, so alternating two names compares each
        /// against the other's last value.
        /// </summary>
        private int cachedValue = -1;

        private NPCBehaviour _behaviour;

        public NPCBehaviour Behaviour
        {
            get
            {
                if (_behaviour == null)
                    _behaviour = GetComponent<NPCBehaviour>();
                return _behaviour;
            }
        }

        private void Start()
        {
            Lanmevia.Singleton<CharacterManager>.Instance.RegisterCharacter(this);
        }

        private void OnEnable()
        {
            foreach (var item in CharacterModelVariants)
                item.CleanList();
            CharacterModelVariants.TrimExcess();
        }

        public bool ObserveCondition(string condition)
        {
            int newValue = DialogueLua.GetVariable(condition).asInt;
            if (newValue != cachedValue)
            {
                cachedValue = newValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A value of 2 enables and 1 disables the NPC behaviour while keeping the object active,
        /// and 0 deactivates the whole object. Any other value logs an error, and the object still
        /// ends up active because only 0 maps to false.
        /// </summary>
        protected override void SetActiveArticy(int value)
        {
            if (Behaviour != null)
                switch (value)
                {
                    case 2:
                        Behaviour.EnableNPCBehaviour(Behaviour.gameObject.name);
                        break;
                    case 1:
                        Behaviour.DisableNPCBehaviour(Behaviour.gameObject.name);
                        break;
                    case 0: break;
                    default:
                        Debug.LogError("Articy variable " + gameObject.name.Replace(" ", string.Empty) +
                                       ".Active is out of the range [0 - 2]");
                        break;
                }

            gameObject.SetActive(value == 0 ? false : true);
        }

        private void OnDestroy()
        {
            // Unregisters only when the application is not quitting, the game is not returning to
            // the menu, and a manager instance exists.
            if (Lanmevia.Singleton<CharacterManager>.applicationIsQuitting == false)
                if (GameManager.IsQuittingToMenu == false)
                    if (Lanmevia.Singleton<CharacterManager>.HasInstance)
                        Lanmevia.Singleton<CharacterManager>.Instance.UnregisterCharacter(this);

            CampaignDependentClothesArray = null;
            SkinnedMeshRendererArray = null;
        }

        [Serializable]
        public class CharacterModelVariant
        {
            public ClothingType ClothingType;

            [SerializeField]
            private bool useCampaignSpecificArray;
            [SerializeField, FormerlySerializedAs("GameObjects")]
            private GameObject[] gameObjects;
            [SerializeField]
            private CampaignDependentReference<GameObject[]> campaignDependentGameObjectsArray;

            public GameObject[] GameObjects
            {
                get
                {
                    if (!useCampaignSpecificArray)
                        return gameObjects;
                    return campaignDependentGameObjectsArray.GetValue(); 
                }
            }
            /// <summary>
            /// Replaces the active array with a copy that has no null entries. In campaign mode the
            /// filtered array is written back through SetValue.
            /// </summary>
            public void CleanList()
            {
                if (useCampaignSpecificArray)
                    campaignDependentGameObjectsArray.SetValue(campaignDependentGameObjectsArray.GetValue().Where(x => x != null).ToArray());
                else
                    gameObjects = gameObjects.Where(x => x != null).ToArray();
            }
        }
    }
}
