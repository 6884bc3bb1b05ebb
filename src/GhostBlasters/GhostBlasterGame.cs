/*
 * Runs an arcade shooter minigame inside a 2D scene. StartGame sets up a player, then Update
 * spawns weighted-random ghosts on a shrinking timer until a wave's power budget is spent.
 * StartNextWave or RestartWave coroutines then advance or replay the wave while showing fading
 * notifications. The Score property spawns weighted pickups at random score intervals, and the
 * Apply methods change static modifiers for a limited time. Highscores live in a static list
 * serialized to a comma-separated save string, which StopGame updates. While nextWaveCoroutine is
 * set, Update spawns nothing, so it also gates spawning.
 */
using Lanmevia;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using InControl;
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using System.Linq;
using static Lake.Audio.FMODEvents;
using FMODUnity;

namespace GhostBlasters
{
    /// <summary>
    /// Holds the state of one arcade session; several counters are static, so they persist across
    /// sessions until StartGame, StopGame or ResetModifiers resets them.
    /// </summary>
    public class GhostBlasterGame : Singleton<GhostBlasterGame>
    {
        /// <summary>
        /// Inspector data for one tutorial prompt; the constructor gives each serialized step its
        /// default text.
        /// </summary>
        [Serializable]
        private class TutorialStep
        {
            public Sprite tutorialKeyboardImage;
            public Sprite tutorialAzertyImage;
            public Sprite tutorialControllerImage;
            public string tutorialText = " to move around.";
            public TutorialStep(string text)
            {
                tutorialText = text;
            }
        }

        private ArcadeInteractable _arcade;
        /// <summary>
        /// Looks up the scene's ArcadeInteractable on first use and caches it; the search runs
        /// again on each access while none is found.
        /// </summary>
        public ArcadeInteractable Arcade
        {
            get
            {
                if (_arcade == null)
                    _arcade = FindObjectOfType<ArcadeInteractable>();

                return _arcade;
            }
        }

        /// <summary>
        /// Serialized, so setting it to finished in the inspector keeps the tutorial off, because
        /// StartTutorial leaves a finished step alone.
        /// </summary>
        [SerializeField]
        private TutorialSteps currentTutorialStep;
        [SerializeField]
        private float nextTutorialStepDelay = 2f;
        [SerializeField]
        private TutorialStep movementTutorial = new TutorialStep(" to move around.");
        [SerializeField]
        private TutorialStep shootingTutorial = new TutorialStep(" to shoot.");
        [SerializeField]
        private TutorialStep chargingTutorial = new TutorialStep(" to use your charge attack.");

        /// <summary>
        /// Digits shown for scores; shorter values are left-padded with zeros and longer ones are
        /// shown in full.
        /// </summary>
        public static readonly int SCORE_DISPLAY_LENGTH = 6;

        private const float OriginalModifierValue = 1f;

        /// <summary>
        /// Static so other objects can read the active multipliers without a reference; each is 1
        /// when no pickup is in effect, and ResetModifiers restores them all.
        /// </summary>
        public static float MultiplierScore = 1f;
        public static float BlasterDamageModifier = 1f;
        public static float BlasterSpeedModifier = 1f;
        public static float WaveDamageModifier = 1f;
        public static float WaveSpeedModifier = 1f;
        /// <summary>
        /// ShockwaveCharges is the live count; StartGame refills it from ShockwaveChargesNewGame,
        /// and ApplyShockwaveChargePickup caps it at ShockwaveChargeLimit.
        /// </summary>
        public static int ShockwaveCharges = 5;
        public static int ShockwaveChargesNewGame = 5;
        public static int ShockwaveChargeLimit = 5;

        [SerializeField]
        private SpawnableGhost[] GhostPrefabs;

        public GameObject PlayerPrefab;
        [HideInInspector]
        public GameObject Player;
        [HideInInspector]
        public Player PlayerScript;
        public Transform SceneParent;
        [HideInInspector]
        public bool IsGameRunning;

        public GameObject Camera2DGameObject;
        private Camera _camera;
        /// <summary>
        /// Cached camera component of Camera2DGameObject; logs an error when no object is assigned.
        /// </summary>
        private Camera Camera2D
        {
            get
            {
                if (_camera == null)
                {
                    if (Camera2DGameObject == null)
                        Debug.LogError("Unable to get camera component, no object assigned.", gameObject);

                    _camera = Camera2DGameObject.GetComponent<Camera>();
                }

                return _camera;
            }
        }

        /// <summary>
        /// Current seconds between spawn attempts; Update shrinks it by 5% per spawn, so 1 becomes
        /// 0.95 and then 0.9025.
        /// </summary>
        public float SpawnTimeSeconds = 1f;
        /// <summary>
        /// Applied to startSpawnTimeSeconds at each new wave, so a wave start of 1 s becomes 0.9 s
        /// and then 0.81 s.
        /// </summary>
        private float spawnTimeMultiplier = 0.9f;
        /// <summary>
        /// The interval each wave starts from, and the one RestartWave returns to.
        /// </summary>
        private float startSpawnTimeSeconds;
        /// <summary>
        /// Spawn interval captured at StartGame, which StopGame restores to both interval fields.
        /// </summary>
        private float startGameSpawnTimeSeconds;
        public int wave = 1;
        private bool readyForNextWave;
        /// <summary>
        /// Sum of PowerLevel over the ghosts spawned this wave, not a head count; Update compares
        /// it with four times maxAmountOfEnemies to end the wave.
        /// </summary>
        [HideInInspector]
        public int enemiesSpawnedThisWave;

        /// <summary>
        /// Cap on the summed PowerLevel of live ghosts; it grows each wave and StopGame restores it
        /// from originalMaxAmountOfEnemies.
        /// </summary>
        public int maxAmountOfEnemies = 10;
        private int originalMaxAmountOfEnemies = 10;
        /// <summary>
        /// At 1, the product (int)(max * 1) never beats max + 1 in StartNextWave, so each wave adds
        /// exactly one to the cap.
        /// </summary>
        private float enemyAmountMultiplier = 1f;

        /// <summary>
        /// Every spawned ghost, used by KillAll and ClearEnemies.
        /// </summary>
        [HideInInspector]
        public List<GameObject> ghostInstances = new List<GameObject>();
        private float spawnTimer;

        [SerializeField]
        private GameObject gameplayUI;

        [SerializeField]
        private int _Score;
        /// <summary>
        /// Setting the score spawns a pickup once the score has risen more than ScorePickupInterval
        /// above the last pickup mark. With an interval of 100 and a mark of 0, a score of 101
        /// spawns one and moves the mark to 101, so the next pickup needs more than 201.
        /// </summary>
        public int Score
        {
            get { return _Score; }
            set
            {
                _Score = value;
                if (_Score > previousPickupScore + ScorePickupInterval)
                {
                    previousPickupScore = _Score;
                    SpawnRandomPickup();
                }

            }
        }

        /// <summary>
        /// Drawn once in Awake from 50 to 149, since the integer overload of Random.Range excludes
        /// its upper bound.
        /// </summary>
        private int ScorePickupInterval;
        private int previousPickupScore;

        [SerializeField]
        private TextMeshProUGUI scoreText;
        public TextMeshProUGUI livesText;
        public TextMeshProUGUI healthText;
        public TextMeshProUGUI chargesText;

        [SerializeField]
        private TextMeshProUGUI notificationText;
        private const string NEXT_WAVE_NOTIFICATION = "Next Wave!";
        private const string RESTARTING_WAVE_NOTIFICATION = "Restarting Wave!";
        private const string LOCATION_NOTIFICATION = "The Library";
        private const string GAME_START_NOTIFICATION = "It's blasting time!";
        private int minScorePickupInterval = 50;
        private int maxScorePickupInterval = 150;
        private float notificationTime = 3f;

        public const string ONESHOT_GAMESTART = "event:/various/ghostblasters/ghostblasters_startmatch";
        public const string ONESHOT_DEATH = "event:/various/ghostblasters/ghostblasters_death";
        public const string ONESHOT_HIT = "event:/various/ghostblasters/ghostblasters_hit";
        public const string ONESHOT_NEXTWAVE = "event:/various/ghostblasters/ghostblasters_nextwave";
        public const string ONESHOT_SHOT = "event:/various/ghostblasters/ghostblasters_shot";
        public const string ONESHOT_BOSS = "event:/various/ghostblasters/ghostblasters_bossincoming";

        /// <summary>
        /// Weighted choices for PickupPrefab.GetRandom; an empty list makes it throw.
        /// </summary>
        public List<PickupPrefab> PickupPrefabs;
        public float PickupMinPlayerDistance = 1f;
        /// <summary>
        /// Live pickup instances counted against MaxPickups; entries leave only through
        /// RemovePickup or ClearPickups.
        /// </summary>
        private List<GameObject> pickups = new List<GameObject>();
        public int MaxPickups = 2;
        /// <summary>
        /// DelayedCameraRender subtracts half of this from each axis of cameraBounds.
        /// </summary>
        [SerializeField]
        private float pickupOutsideBoundary = 32f;
        /// <summary>
        /// Retry counter for GetRandomPickupPosition; it is cleared when a position is accepted.
        /// </summary>
        private int recursionCount = 0;
        private int recursionLimit = 5;
        /// <summary>
        /// Summed PowerLevel of live ghosts; ClearEnemies zeroes it, and Update waits for it to
        /// reach zero before a new wave.
        /// </summary>
        [HideInInspector]
        public int amountOfActiveEnemies = 0;

        public GameObject ExplosionObject;

        public GameObject Menu;

        /// <summary>
        /// Iterates over a copy so that changes DestroySelf makes to ghostInstances can't break the
        /// loop, then shakes the camera. Inside ShakeCamera, the intensity of 1 becomes 0.01.
        /// </summary>
        public void KillAll()
        {
            foreach (var item in ghostInstances.ToList())
            {
                item.GetComponent<Enemy>().DestroySelf(true, false);
            }

            ShakeCamera(0.5f, 1f);
        }

        /// <summary>
        /// Restores every timed modifier but not ShockwaveCharges. Called in Awake and when a wave
        /// ends; timers from earlier Apply calls may still fire afterwards and set 1 again.
        /// </summary>
        public void ResetModifiers()
        {
            MultiplierScore = OriginalModifierValue;
            BlasterDamageModifier = OriginalModifierValue;
            BlasterSpeedModifier = OriginalModifierValue;
            WaveDamageModifier = OriginalModifierValue;
            WaveSpeedModifier = OriginalModifierValue;
        }

        /// <summary>
        /// The weighted pick happens before the MaxPickups check, and nothing is created once the
        /// cap is reached. A new pickup goes under SceneParent at a point from
        /// GetRandomPickupPosition.
        /// </summary>
        private void SpawnRandomPickup()
        {
            var pickup = GetRandomPickup();
            if (pickup != null)
            {
                if (pickups.Count < MaxPickups)
                {
                    var pos = GetRandomPickupPosition();

                    var pickupInstance = Instantiate(pickup);
                    pickupInstance.transform.SetParent(SceneParent);
                    pickupInstance.transform.position = pos;
                    pickups.Add(pickupInstance);
                }
            }
        }

        /// <summary>
        /// Removes a pickup from the tracked list so the MaxPickups cap frees up; objects not in
        /// the list are ignored.
        /// </summary>
        public void RemovePickup(GameObject pickup)
        {
            if (pickups != null && pickups.Contains(pickup))
            {
                pickups.Remove(pickup);
            }
        }

        private GameObject GetRandomPickup()
        {
            return PickupPrefab.GetRandom(PickupPrefabs);
        }

        /// <summary>
        /// Spawns the effect under this object's parent with a uniform scale, and schedules its
        /// destruction after lifeTime seconds (0.25 by default).
        /// </summary>
        public void CreateExplosion(GameObject explosionPrefab, Vector3 position, Quaternion rotation, float scale = 1f, float lifeTime = 0.25f)
        {
            var explosion = Instantiate(explosionPrefab, transform.parent);
            explosion.transform.position = position;
            explosion.transform.rotation = rotation;
            explosion.transform.localScale = new Vector3(scale, scale, scale);

            Destroy(explosion, lifeTime);
        }

        /// <summary>
        /// A prefab with a relative weight; the weights need not sum to 1.
        /// </summary>
        [Serializable]
        public class PickupPrefab
        {
            public GameObject prefab;
            public float weight;

            /// <summary>
            /// Running total that GetRandom writes into each item on every call.
            /// </summary>
            private float cumulativeSum;

            private static System.Random randomInstance = new System.Random();
            /// <summary>
            /// Builds cumulative weights, draws a number in [0, total) and returns the first item
            /// whose running total reaches it. With weights 1 and 3 the totals are 1 and 4, so a
            /// draw of 2.5 skips the first item and picks the second, which wins three times in
            /// four. An empty list leaves no match and throws; when every weight is 0, the first
            /// item matches.
            /// </summary>
            public static GameObject GetRandom(List<PickupPrefab> items)
            {
                var totalweight = 0.0f;
                var count = items.Count();
                for (var i = 0; i < count; i++)
                {
                    totalweight += items[i].weight;
                    items[i].cumulativeSum = totalweight;
                }

                var divSpot = randomInstance.NextDouble() * totalweight;

                var result = items.FirstOrDefault(i => i.cumulativeSum >= divSpot);

                if (result == null)
                {
                    throw new Exception("No item chosen - there seems to be a problem with the probability distribution.");
                }
                return result.prefab;
            }
        }

        /// <summary>
        /// Draws a point in the central part of the view. While a Player-layer collider lies within
        /// PickupMinPlayerDistance, it redraws through a recursive call. After recursionLimit
        /// retries, that call returns a fresh draw without the overlap test.
        /// </summary>
        private Vector2 GetRandomPickupPosition()
        {
            var point = GetRandomPositionInBounds();
            if (Physics2D.OverlapCircle(point, PickupMinPlayerDistance, LayerMask.GetMask("Player")))
            {
                if (recursionCount < recursionLimit)
                {
                    recursionCount++;
                    point = GetRandomPickupPosition();
                }
                else
                {
                    return GetRandomPositionInBounds();
                }
            }
            // Reached on an accepted point or after a retry returns; clears the counter for the
            // next pickup.
            recursionCount = 0;
            return point;
        }

        /// <summary>
        /// Input bindings whose controller icons the tutorial shows.
        /// </summary>
        private GhostBlastersPlayerActions GhostBlastersPlayerActions
        {
            get { return InputManager.Instance.PlayerInput.GhostBlastersPlayerActions; }
        }

        /// <summary>
        /// Leaderboard rows filled by index from Highscores; UpdateLeaderboards needs Highscores to
        /// hold at least this many entries.
        /// </summary>
        public List<UIKeyValuePair> UIHighscores = new List<UIKeyValuePair>();

        [Serializable]
        public class UIKeyValuePair
        {
            public TextMeshProUGUI NameField;
            public TextMeshProUGUI ScoreField;
        }

        /// <summary>
        /// Shows the tutorial only when the current player key has no leaderboard entry; once that
        /// key appears, the step is set to finished. The else belongs to the inner if, so a step
        /// that is already finished is left untouched.
        /// </summary>
        private void StartTutorial()
        {
            if (currentTutorialStep != TutorialSteps.finished)
                if (Highscores.TrueForAll(x => x.name != GetPlayerKey()))
                {
                    currentTutorialStep = TutorialSteps.movement;
                    SetTutorialStep(currentTutorialStep);
                }
                else
                {
                    currentTutorialStep = TutorialSteps.finished;
                }
        }

        private static readonly string KEY_MEREDITH = "MW";
        private static readonly string KEY_THOMAS = "TW";
        private static readonly string KEY_LORI = "LOR";

        /// <summary>
        /// The Classic campaign gets one key and every other campaign gets the other. StopGame
        /// stores the run's score under this key, and StartTutorial tests for it.
        /// </summary>
        private string GetPlayerKey()
        {
            if (GameManager.CurrentCampaign != Campaign.Classic)
                return KEY_THOMAS;
            else
                return KEY_MEREDITH;
        }

        /// <summary>
        /// Polled each frame while the game runs and the tutorial panel is shown. Movement or aim
        /// past a 0.005 dead zone on either axis, or the shockwave input, queues the next step
        /// after nextTutorialStepDelay seconds.
        /// </summary>
        private void UpdateTutorial()
        {
            if (!UserInterfaceManager.Instance.TutorialUI.activeSelf)
                return;

            switch (currentTutorialStep)
            {
                case TutorialSteps.movement:
                    if (Mathf.Abs(PlayerScript.Input.MoveHorizontal) > 0.005f || Mathf.Abs(PlayerScript.Input.MoveVertical) > 0.005f)
                        ContinueTutorial(nextTutorialStepDelay);
                    break;
                case TutorialSteps.shooting:
                    if (Mathf.Abs(PlayerScript.Input.FireHorizontal) > 0.005f || Mathf.Abs(PlayerScript.Input.FireVertical) > 0.005f)
                        ContinueTutorial(nextTutorialStepDelay);
                    break;
                case TutorialSteps.charging:
                    if (PlayerScript.Input.SpectralShockwaveInput)
                        ContinueTutorial(nextTutorialStepDelay);
                    break;
                case TutorialSteps.finished:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pending delayed advance; while it is non-null, further input queues nothing.
        /// </summary>
        private Coroutine continueTutorialRoutine;

        private IEnumerator ContinueTutorialDelayed(float time)
        {
            yield return new WaitForSeconds(time);
            ContinueTutorial();
            continueTutorialRoutine = null;
        }

        /// <summary>
        /// Advances by one enum value, relying on the declaration order movement, shooting,
        /// charging, finished; the step after charging hides the panel. If the game stopped while
        /// the delay ran, the step goes back to movement without showing anything.
        /// </summary>
        private void ContinueTutorial()
        {
            if (currentTutorialStep == TutorialSteps.finished)
                return;

            if (!IsGameRunning)
            {
                currentTutorialStep = TutorialSteps.movement;
                return;
            }

            currentTutorialStep++;
            SetTutorialStep(currentTutorialStep);
        }

        /// <summary>
        /// Queues at most one delayed advance at a time. With the default delay of 2, moving the
        /// stick shows the shooting prompt two seconds later.
        /// </summary>
        private void ContinueTutorial(float delay)
        {
            if (currentTutorialStep == TutorialSteps.finished)
                return;

            if (continueTutorialRoutine == null)
            {
                continueTutorialRoutine = StartCoroutine(ContinueTutorialDelayed(delay));
            }
        }

        /// <summary>
        /// Shows the prompt and input icon for a step, or hides the panel for finished.
        /// </summary>
        private void SetTutorialStep(TutorialSteps step)
        {
            switch (step)
            {
                case TutorialSteps.movement:
                    SetTutorialStepInterface(movementTutorial, GhostBlastersPlayerActions.LeftStickUp);
                    break;
                case TutorialSteps.shooting:
                    SetTutorialStepInterface(shootingTutorial, GhostBlastersPlayerActions.RightStickUp);
                    break;
                case TutorialSteps.charging:
                    SetTutorialStepInterface(chargingTutorial, GhostBlastersPlayerActions.SpectralShockwave);
                    break;
                case TutorialSteps.finished:
                    UserInterfaceManager.Instance.TutorialUI.SetActive(false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the prompt text, turns the panel off and on again, then shows the icon that
        /// ControllerImageLibrary returns for the action.
        /// </summary>
        private void SetTutorialStepInterface(TutorialStep step, PlayerAction action)
        {
            UserInterfaceManager.Instance.TutorialUI.SetActive(false);
            UserInterfaceManager.Instance.TutorialImage.enabled = true;
            UserInterfaceManager.Instance.TutorialText.text = step.tutorialText;
            UserInterfaceManager.Instance.TutorialUI.SetActive(true);
            UserInterfaceManager.Instance.TutorialImage.sprite = ControllerImageLibrary.Instance.FindSpriteForPlayerAction(action);
        }

        /// <summary>
        /// Order matters, because ContinueTutorial increments through these values.
        /// </summary>
        private enum TutorialSteps
        {
            movement, shooting, charging, finished
        }

        /// <summary>
        /// Static and shared by every instance. LoadHighscores orders it ascending and SortScores
        /// descending, and the leaderboard reads it by index.
        /// </summary>
        public static List<CharacterScore> Highscores = new List<CharacterScore>();

        /// <summary>
        /// Parses the saved string of comma-separated "highscore-NAME.SCORE" entries into
        /// Highscores. When there is no save or the string is empty, default scores are generated,
        /// saved and serialized, then parsed back like saved data. Each entry needs a '.' followed
        /// by an integer; otherwise the index access or the Convert call throws.
        /// </summary>
        public static void LoadHighscores()
        {
            var scores = string.Empty;

            if (DataManager.CurrentLoad != null && DataManager.CurrentLoad.GameData != null)
            {
                scores = DataManager.CurrentLoad.GameData.ArcadeHighscore;
            }


            if (string.IsNullOrEmpty(scores) || scores == null || scores == string.Empty)
            {
                GenerateDefaultScores();
                scores = GetHighscoreData();
            }

            var rawData = scores.Split(',');

            Highscores.Clear();
            foreach (var rawScore in rawData)
            {
                var data = rawScore.Split('.');
                var key = data[0];

                // Strips every occurrence of the prefix so only the name remains.
                while (key.Contains("highscore-"))
                {
                    key = key.Replace("highscore-", "");
                }

                Highscores.Add(new CharacterScore()
                {
                    name = key,
                    score = System.Convert.ToInt32(data[1])
                });
            }

            // Ascending order; OnEnable and SetScore re-sort it descending before use.
            Highscores = Highscores.OrderBy(x => x.score).ToList();
        }

        /// <summary>
        /// Fills five fixed entries per campaign, with KEY_LORI always the highest, and saves them
        /// at once; StopGame looks up that entry as the score to beat.
        /// </summary>
        private static void GenerateDefaultScores()
        {
            Highscores.Clear();

            switch (GameManager.CurrentCampaign)
            {
                case Campaign.Classic:
                    Highscores.Add(new CharacterScore() { name = "FRA", score = 765 });
                    Highscores.Add(new CharacterScore() { name = "ROB", score = 1205 });
                    Highscores.Add(new CharacterScore() { name = "MAU", score = 1675 });
                    Highscores.Add(new CharacterScore() { name = "KAY", score = 2000 });
                    Highscores.Add(new CharacterScore() { name = KEY_LORI, score = 10000 });
                    break;
                case Campaign.SeasonsGreetings:
                    Highscores.Add(new CharacterScore() { name = "BEN", score = 725 });
                    Highscores.Add(new CharacterScore() { name = "MAU", score = 860 });
                    Highscores.Add(new CharacterScore() { name = "ANG", score = 1105 });
                    Highscores.Add(new CharacterScore() { name = "KAY", score = 1600 });
                    Highscores.Add(new CharacterScore() { name = KEY_LORI, score = 8000 });
                    break;
                default:
                    Highscores.Add(new CharacterScore() { name = "FRA", score = 765 });
                    Highscores.Add(new CharacterScore() { name = "ROB", score = 1205 });
                    Highscores.Add(new CharacterScore() { name = "MAU", score = 1675 });
                    Highscores.Add(new CharacterScore() { name = "KAY", score = 2000 });
                    Highscores.Add(new CharacterScore() { name = KEY_LORI, score = 10000 });
                    break;
            }

            SaveHighscores();
        }

        private const string STORAGE_KEY = "highscores";
        /// <summary>
        /// Leaderboard size that SetScore keeps.
        /// </summary>
        private const int MAX_SCORES = 5;

        [Serializable]
        public struct CharacterScore
        {
            public string name;
            public int score;
        }

        /// <summary>
        /// Inverse of LoadHighscores: entries ABC 100 and DEF 2000 give
        /// "highscore-ABC.100,highscore-DEF.2000", with a comma only between entries.
        /// </summary>
        private static string GetHighscoreData()
        {
            string data = string.Empty;

            for (int i = 0; i < Highscores.Count; i++)
            {
                data += "highscore-" + Highscores[i].name + "." + Highscores[i].score.ToString();

                if (i < Highscores.Count - 1)
                {
                    data += ",";
                }
            }

            return data;
        }

        /// <summary>
        /// Writes the serialized list to the current save's game data; DataManager.CurrentSave must
        /// be set.
        /// </summary>
        private static void SaveHighscores()
        {
            var scores = GetHighscoreData();
            DataManager.CurrentSave.GameData.SetHighscoreData(scores);
        }

        /// <summary>
        /// Appends the run, sorts descending and trims to MAX_SCORES, then reports whether an equal
        /// entry remains. Struct Contains compares name and score, so a run of 500 against five
        /// scores of at least 765 is cut and returns false. OrderByDescending keeps insertion order
        /// on ties, so a new score equal to the fifth lands after it and is cut.
        /// </summary>
        private bool SetScore(string key, int value)
        {
            while (key.Contains("highscore-"))
            {
                key = key.Replace("highscore-", "");
            }

            var score = new CharacterScore { name = key, score = value };

            Highscores.Add(score);
            SortScores();

            if (Highscores.Count > MAX_SCORES)
            {
                Highscores.RemoveRange(MAX_SCORES, (Highscores.Count) - MAX_SCORES);
            }

            if (Highscores.Contains(score))
                return true;

            return false;
        }

        /// <summary>
        /// Replaces the list with a new descending copy.
        /// </summary>
        private void SortScores()
        {
            Highscores = Highscores.OrderByDescending(x => x.score).ToList();
        }

        /// <summary>
        /// Runs the callback after the Yielders.Get wait; a null callback just ends the routine.
        /// </summary>
        private IEnumerator ExecuteAfterTime(float time, Action callback)
        {
            yield return Yielders.Get(time);

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Each enable re-sorts and redraws the leaderboard and returns to the menu, which stops
        /// any running game. It then defers camera setup by one frame. SetStateIdle runs after the
        /// SetStateMenu call inside OpenMenu, so idle is the state left set.
        /// </summary>
        private void OnEnable()
        {
            SortScores();
            UpdateLeaderboards();
            Instance.OpenMenu();
            ArcadeInteractable.SetStateIdle();

            StartCoroutine(DelayedCameraRender());
        }

        private Camera mRenderCamera;
        /// <summary>
        /// Score at the start of the current wave; RestartWave rolls Score back to it.
        /// </summary>
        private int BeginWaveScore = 0;
        private Bounds cameraBounds;

        /// <summary>
        /// Waits one frame, renders the 2D camera once, then shrinks its orthographic bounds by
        /// half of pickupOutsideBoundary per axis; with 32, each size component loses 16.
        /// </summary>
        private IEnumerator DelayedCameraRender()
        {
            yield return null;

            if (Camera2DGameObject != null)
                mRenderCamera = Camera2DGameObject.GetComponent<Camera>();

            mRenderCamera?.Render();
            cameraBounds = Camera2D.OrthographicBounds();
            var size = cameraBounds.size;
            size.x -= pickupOutsideBoundary / 2;
            size.y -= pickupOutsideBoundary / 2;
            cameraBounds.size = size;
        }

        /// <summary>
        /// Finds the menu and gameplay UI by scene path when they are not assigned, shows the menu,
        /// hides the gameplay UI and refreshes the arcade state. A running game is stopped with the
        /// default saveHighScore, so the run's score is recorded.
        /// </summary>
        public void OpenMenu()
        {
            if (Menu == null)
                Menu = GameObject.Find("2D Scene/Canvas/Menu");
            if (Menu != null)
                Menu.SetActive(true);

            if (gameplayUI == null)
                gameplayUI = GameObject.Find("2D Scene/Canvas/Gameplay UI");
            if (gameplayUI != null)
                gameplayUI.SetActive(false);

            ArcadeInteractable.SetStateMenu();

            if (Arcade != null)
                Arcade.UpdateState();

            if (IsGameRunning)
                StopGame();
        }

        /// <summary>
        /// Set while an intro, next-wave or restart sequence runs. Update spawns nothing until it
        /// is null again, and StopGame stops it.
        /// </summary>
        [HideInInspector]
        public Coroutine nextWaveCoroutine;

        /// <summary>
        /// Uses Menu as OpenMenu left it.
        /// </summary>
        public void CloseMenu()
        {
            Menu.SetActive(false);
        }

        /// <summary>
        /// Resets wave state and snapshots maxAmountOfEnemies and SpawnTimeSeconds so StopGame can
        /// restore them. Setting Score to 0 through the property can't spawn a pickup. The player
        /// spawns at SceneParent's origin, and the intro coroutine is stored in nextWaveCoroutine
        /// so that spawning waits for it to end.
        /// </summary>
        public void StartGame()
        {
            wave = 1;
            enemiesSpawnedThisWave = 0;
            readyForNextWave = false;
            BeginWaveScore = 0;
            originalMaxAmountOfEnemies = maxAmountOfEnemies;
            startGameSpawnTimeSeconds = SpawnTimeSeconds;

            Arcade.SetAnimationPlaying();
            ArcadeInteractable.SetStateGame();

            RuntimeManager.PlayOneShot(ONESHOT_GAMESTART, Arcade.transform.position);

            if (Player != null)
                Destroy(Player);

            Score = 0;
            previousPickupScore = 0;
            ShockwaveCharges = ShockwaveChargesNewGame;

            Player = Instantiate(PlayerPrefab, SceneParent);
            Player.transform.localPosition = Vector3.zero;

            gameplayUI.SetActive(true);
            CloseMenu();
            StartTutorial();

            ArcadeInteractable.IsPlayerPlaying = true;
            IsGameRunning = true;

            // Classic campaign only: sets dialogue flags for having played; the first flag is set
            // only when it is unset and the play-together flag is false.
            if (GameManager.CurrentCampaign == Campaign.Classic)
            {
                if (!DialogueLua.GetVariable("MeredithWeiss.PlayedGhostblasters").AsBool)
                {
                    if (!DialogueLua.GetVariable("LoriYoung.IsPlayingGhostblasters").AsBool)
                    {
                        DialogueLua.SetVariable("MeredithWeiss.PlayedGhostblasters", true);
                    }
                }

                if (DialogueLua.GetVariable("LoriYoung.IsPlayingGhostblasters").AsBool)
                {
                    DialogueLua.SetVariable("MeredithWeiss.PlayedGhostblastersWithLori", true);
                }
            }

            nextWaveCoroutine = StartCoroutine(StartGameRoutine());
        }

        /// <summary>
        /// After one second, fades the location title in over 0.5 s, holds it for notificationTime
        /// minus 0.5 (2.5 s by default) and fades it out. The start message then follows the same
        /// pattern. t carries over between the loops, so each fade starts where the last one
        /// stopped.
        /// </summary>
        private IEnumerator StartGameRoutine()
        {
            yield return new WaitForSeconds(1f);
            var t = 0f;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                ShowNotification(LOCATION_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            ShowNotification(LOCATION_NOTIFICATION, 1f);
            yield return new WaitForSeconds(notificationTime - 0.5f);
            while (t > 0f)
            {
                t -= Time.deltaTime;
                ShowNotification(LOCATION_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            HideNotification();
            // Leaves one frame with nothing shown between the two messages.
            yield return null;


            while (t < 0.5f)
            {
                t += Time.deltaTime;
                ShowNotification(GAME_START_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            ShowNotification(GAME_START_NOTIFICATION, 1f);
            yield return new WaitForSeconds(notificationTime - 0.5f);
            while (t > 0f)
            {
                t -= Time.deltaTime;
                ShowNotification(GAME_START_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            HideNotification();

            // Clearing this lets Update begin spawning.
            nextWaveCoroutine = null;
        }

        /// <summary>
        /// Plays the death sound at the arcade and destroys the player object if it exists.
        /// </summary>
        public void KillPlayer()
        {
            RuntimeManager.PlayOneShot(ONESHOT_DEATH, Arcade.transform.position);
            if (Player != null)
                Destroy(Player);
        }

        /// <summary>
        /// Destroys every tracked ghost and zeroes the power count directly, without going through
        /// each Enemy component.
        /// </summary>
        public void ClearEnemies()
        {
            foreach (var item in ghostInstances)
            {
                Destroy(item);
            }
            ghostInstances.Clear();
            amountOfActiveEnemies = 0;
        }

        /// <summary>
        /// Destroys every tracked pickup and empties the list.
        /// </summary>
        public void ClearPickups()
        {
            foreach (var item in pickups)
            {
                Destroy(item);
            }
            pickups.Clear();
        }

        /// <summary>
        /// Coroutine that replays the current wave; the caller has to start it. It recentres the
        /// player, removes the ghosts, resets the wave's spawn count and sets time scale back to 1.
        /// After the fade sequence, the spawn interval returns to this wave's start and
        /// nextWaveCoroutine is cleared so Update resumes. Pickups already placed stay.
        /// </summary>
        public IEnumerator RestartWave()
        {

            RuntimeManager.PlayOneShot(ONESHOT_DEATH, Arcade.transform.position);
            Player.transform.localPosition = Vector3.zero;
            ClearEnemies();
            enemiesSpawnedThisWave = 0;
            // Rolls back any points earned during the failed attempt.
            Score = BeginWaveScore;
            Time.timeScale = 1f;

            var t = 0f;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                ShowNotification(RESTARTING_WAVE_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            ShowNotification(RESTARTING_WAVE_NOTIFICATION, 1f);
            yield return new WaitForSeconds(notificationTime - 0.5f);
            while (t > 0f)
            {
                t -= Time.deltaTime;
                ShowNotification(RESTARTING_WAVE_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            HideNotification();

            SpawnTimeSeconds = startSpawnTimeSeconds;
            spawnTimer = 0;
            readyForNextWave = false;
            nextWaveCoroutine = null;
        }

        /// <summary>
        /// Ends the session. It stops any wave coroutine, removes the player, ghosts and pickups,
        /// and restores the starting enemy cap and spawn interval. It also hides the tutorial and
        /// resets time scale. With saveHighScore, the save and redraw happen only if the run made
        /// the top MAX_SCORES.
        /// </summary>
        public void StopGame(bool saveHighScore = true)
        {
            IsGameRunning = false;
            Arcade.IsPlayingForConversation = false;
            Arcade.StopAnimationPlaying();
            if (nextWaveCoroutine != null)
                StopCoroutine(nextWaveCoroutine);

            KillPlayer();
            ClearEnemies();
            ClearPickups();
            maxAmountOfEnemies = originalMaxAmountOfEnemies;
            SpawnTimeSeconds = startSpawnTimeSeconds = startGameSpawnTimeSeconds;
            SetTutorialStep(TutorialSteps.finished);
            Time.timeScale = 1;
            BeginWaveScore = 0;

            if (saveHighScore)
            {
                if (SetScore(GetPlayerKey(), Score))
                {
                    SaveHighscores();
                    UpdateLeaderboards();
                }
            }

            // Looks up the score of the KEY_LORI entry; a result of 0 means no entry was found,
            // and that is logged.
            int scoreToBeat = 0;

            for (int i = 0; i < Highscores.Count; i++)
            {
                if (Highscores[i].name == KEY_LORI)
                {
                    scoreToBeat = Highscores[i].score;
                    break;
                }
            }

            if (scoreToBeat == 0)
            {
                Debug.LogError("Lori's highscore could not be found in the highscore list using key: " + KEY_LORI, gameObject);
            }

            // In Classic, beating that score sets one dialogue flag, and otherwise a score above
            // 2000 sets another. With a target of 10000, a score of 9000 sets only the second
            // flag.
            if (GameManager.CurrentCampaign == Campaign.Classic)
            {
                if (Score > scoreToBeat)
                {
                    DialogueLua.SetVariable("MeredithWeiss.GhostblastersHighscore", true);
                }
                else if (Score > 2000)
                {
                    DialogueLua.SetVariable("MeredithWeiss.GhostblastersGoodScore", true);
                }
            }
        }

        /// <summary>
        /// Writes each UI row from the same index of Highscores, stripping the prefix; when the
        /// name holds a '-', it shows split element 1, the segment after the first '-'. Scores are
        /// zero-padded to SCORE_DISPLAY_LENGTH, so 765 shows as 000765, while a seven-digit score
        /// gets no padding.
        /// </summary>
        private void UpdateLeaderboards()
        {
            for (int i = 0; i < UIHighscores.Count; i++)
            {
                var key = Highscores[i].name;

                while (key.Contains("highscore-"))
                {
                    key = key.Replace("highscore-", "");
                }
                var nameField = UIHighscores[i].NameField;

                if (key.Contains("-"))
                {
                    var split = key.Split('-');
                    nameField.text = split[1];
                }
                else
                {
                    nameField.text = key;
                }

                var score = Highscores[i].score;
                var stringScore = string.Empty;

                for (int j = 0; j < SCORE_DISPLAY_LENGTH - Highscores[i].score.ToString().Length; j++)
                {
                    stringScore += "0";
                }
                stringScore += score.ToString();

                UIHighscores[i].ScoreField.text = stringScore;
            }
        }

        /// <summary>
        /// Records the inspector spawn interval as the wave start, clears the modifiers and draws
        /// the pickup interval once for this object's lifetime.
        /// </summary>
        private void Awake()
        {
            startSpawnTimeSeconds = SpawnTimeSeconds;
            ResetModifiers();
            ScorePickupInterval = UnityEngine.Random.Range(minScorePickupInterval, maxScorePickupInterval);
        }

        /// <summary>
        /// Uses the same zero padding as the leaderboard: 42 becomes 000042.
        /// </summary>
        private void UpdateScoreUI()
        {
            var scoreString = Score.ToString();
            int startingLength = scoreString.Length;
            for (int i = 0; i < SCORE_DISPLAY_LENGTH - startingLength; i++)
            {
                scoreString = "0" + scoreString;
            }
            scoreText.text = scoreString;
        }

        /// <summary>
        /// Does nothing while paused or stopped. Once the wave's spawn budget is spent, it waits
        /// for the active power to reach zero and starts StartNextWave once. Otherwise, unless a
        /// sequence is running, it spawns on the timer while live power is below the cap.
        /// </summary>
        private void Update()
        {
            if (GameManager.IsGamePaused)
                return;

            if (!IsGameRunning)
                return;

            UpdateTutorial();
            UpdateScoreUI();

            if (readyForNextWave)
            {
                if (amountOfActiveEnemies <= 0 && nextWaveCoroutine == null)
                {
                    nextWaveCoroutine = StartCoroutine(StartNextWave());
                }

                return;
            }

            if (nextWaveCoroutine != null)
                return;

            spawnTimer += Time.deltaTime;
            // The timer resets even when the cap blocks a spawn, so the next attempt waits a full
            // interval.
            if (spawnTimer >= SpawnTimeSeconds)
            {
                if (amountOfActiveEnemies < maxAmountOfEnemies)
                {
                    SpawnEnemy();
                    // Each spawn shortens the interval by 5% within the wave.
                    SpawnTimeSeconds *= 0.95f;

                    // The wave ends once more than four caps' worth of power has spawned: with a
                    // cap of 10, at the spawn that takes the total past 40.
                    if (enemiesSpawnedThisWave > maxAmountOfEnemies * 4)
                    {
                        readyForNextWave = true;
                    }
                }
                spawnTimer = 0f;
            }
        }

        /// <summary>
        /// Plays the wave sound, grants one shockwave charge only if none remain, and shows the
        /// fade sequence. It then tightens the wave: the modifiers reset, the start interval is
        /// multiplied by 0.9, the cap goes up, the counters clear and 1000 points are awarded.
        /// </summary>
        private IEnumerator StartNextWave()
        {
            RuntimeManager.PlayOneShot(ONESHOT_NEXTWAVE, Arcade.transform.position);
            if (ShockwaveCharges == 0)
            {
                ShockwaveCharges++;
            }
            UpdateChargesText();

            var t = 0f;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                ShowNotification(NEXT_WAVE_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            ShowNotification(NEXT_WAVE_NOTIFICATION, 1f);
            yield return new WaitForSeconds(notificationTime - 0.5f);
            while (t > 0f)
            {
                t -= Time.deltaTime;
                ShowNotification(NEXT_WAVE_NOTIFICATION, t / 0.5f);
                yield return null;
            }

            HideNotification();

            ResetModifiers();

            startSpawnTimeSeconds *= spawnTimeMultiplier;

            SpawnTimeSeconds = startSpawnTimeSeconds;

            // A cap of 10 with a multiplier of 1 gives max(10, 11) = 11.
            maxAmountOfEnemies = Mathf.Max((int)(maxAmountOfEnemies * enemyAmountMultiplier), maxAmountOfEnemies + 1);

            enemiesSpawnedThisWave = 0;
            wave++;
            readyForNextWave = false;
            // Goes through the property, so the bonus can spawn a pickup; BeginWaveScore is taken
            // after it, so a restart keeps the bonus.
            Score += 1000;
            BeginWaveScore = Score;
            nextWaveCoroutine = null;
        }

        /// <summary>
        /// Alpha sets the fade level; the fade loops pass t / 0.5, so 0.25 s into a fade gives 0.5.
        /// </summary>
        private void ShowNotification(string text, float alpha = 1f)
        {
            notificationText.text = text;
            notificationText.gameObject.SetActive(true);
            notificationText.alpha = alpha;
        }

        /// <summary>
        /// Clears the text and deactivates the notification object.
        /// </summary>
        private void HideNotification()
        {
            notificationText.text = string.Empty;
            notificationText.gameObject.SetActive(false);
        }

        /// <summary>
        /// A ghost type is eligible on each wave listed in startingWaves and on every wave after
        /// the last one listed. The array must not be empty, since its last element is read.
        /// spawnChance is the type's integer weight.
        /// </summary>
        [Serializable]
        private class SpawnableGhost
        {
            public GameObject prefab;
            public int[] startingWaves;
            public int spawnChance = 1;
        }

        /// <summary>
        /// Sums the weights of eligible ghost types, draws an integer in [0, sum) and subtracts
        /// weights in order until the draw goes negative. With weights 3 and 1, draws 0 to 2 pick
        /// the first and a draw of 3 picks the second. At least one type must be eligible or no
        /// prefab is found. The ghost is placed on a radius-2 circle around SceneParent's origin,
        /// and its PowerLevel is added to both counters.
        /// </summary>
        private void SpawnEnemy()
        {
            int chanceMax = 0;
            foreach (var ghostPrefab in GhostPrefabs)
            {
                if (ghostPrefab.startingWaves.Contains(wave) || wave > ghostPrefab.startingWaves[ghostPrefab.startingWaves.Length - 1])
                {
                    chanceMax += ghostPrefab.spawnChance;
                    if (ArcadeInteractable.IsDebugMode)
                        Debug.Log("added: " + ghostPrefab.prefab);
                }
            }

            GameObject prefabToSpawn = null;

            var chance = UnityEngine.Random.Range(0, chanceMax);
            foreach (var ghostPrefab in GhostPrefabs)
            {
                if (ghostPrefab.startingWaves.Contains(wave) || wave > ghostPrefab.startingWaves[ghostPrefab.startingWaves.Length - 1])
                {
                    chance -= ghostPrefab.spawnChance;
                    if (chance < 0)
                    {
                        prefabToSpawn = ghostPrefab.prefab;
                        break;
                    }
                }
            }

            var newGhostInstance = Instantiate(prefabToSpawn, transform);
            newGhostInstance.transform.SetParent(SceneParent);
            newGhostInstance.transform.localPosition = GetRandomVector3();
            var enemyComponent = newGhostInstance.GetComponent<Enemy>();
            enemyComponent.explosionObject = ExplosionObject;
            amountOfActiveEnemies += enemyComponent.PowerLevel;
            enemiesSpawnedThisWave += enemyComponent.PowerLevel;
            ghostInstances.Add(newGhostInstance);
        }

        /// <summary>
        /// Picks a point in the central 60% of the camera view on each axis and sets z to 0.
        /// </summary>
        private Vector3 GetRandomPositionInBounds()
        {
            var randomViewportPoint = new Vector2(
                UnityEngine.Random.Range(0.2f, 0.8f),
                UnityEngine.Random.Range(0.2f, 0.8f));

            var point = Camera2D.ViewportToWorldPoint(randomViewportPoint);
            return new Vector3(point.x, point.y, 0);
        }

        /// <summary>
        /// Returns a point at distance 2 from the origin in a random direction, used as a local
        /// spawn position.
        /// </summary>
        private Vector3 GetRandomVector3()
        {
            var randomTheta = UnityEngine.Random.Range(0f, Mathf.PI * 2);

            var x = Mathf.Cos(randomTheta) * 2f;
            var y = Mathf.Sin(randomTheta) * 2f;

            return new Vector3(x, y, 0f);
        }

        /// <summary>
        /// Sets the multiplier and starts a timer that restores 1 after duration. Each call starts
        /// its own timer and none is cancelled, so the first timer to expire restores the value,
        /// even if a later call set it.
        /// </summary>
        public void ApplyScoreMultiplier(float multiplier, float duration)
        {
            MultiplierScore = multiplier;
            StartCoroutine(Wait(duration, () => MultiplierScore = OriginalModifierValue));
        }

        /// <summary>
        /// Same timed pattern as ApplyScoreMultiplier, for blaster speed.
        /// </summary>
        public void ApplyBlasterSpeedUpgrade(float modifierValue, float duration)
        {
            BlasterSpeedModifier = modifierValue;
            StartCoroutine(Wait(duration, () => BlasterSpeedModifier = OriginalModifierValue));
        }

        /// <summary>
        /// Same timed pattern, for blaster damage.
        /// </summary>
        public void ApplyBlasterDamageUpgrade(float modifierValue, float duration)
        {
            BlasterDamageModifier = modifierValue;
            StartCoroutine(Wait(duration, () => BlasterDamageModifier = OriginalModifierValue));
        }

        /// <summary>
        /// Same timed pattern, for shockwave speed.
        /// </summary>
        public void ApplyShockwaveSpeedUpgrade(float modifierValue, float duration)
        {
            WaveSpeedModifier = modifierValue;
            StartCoroutine(Wait(duration, () => WaveSpeedModifier = OriginalModifierValue));
        }

        /// <summary>
        /// Same timed pattern, for shockwave damage.
        /// </summary>
        public void ApplyShockwaveDamageUpgrade(float modifierValue, float duration)
        {
            WaveDamageModifier = modifierValue;
            StartCoroutine(Wait(duration, () => WaveDamageModifier = OriginalModifierValue));
        }

        /// <summary>
        /// Adds charges and clamps to ShockwaveChargeLimit: 4 plus 3 with a limit of 5 leaves 5.
        /// </summary>
        public void ApplyShockwaveChargePickup(int amount)
        {
            ShockwaveCharges += amount;

            if (ShockwaveCharges > ShockwaveChargeLimit)
            {
                ShockwaveCharges = ShockwaveChargeLimit;
            }
            UpdateChargesText();
        }

        /// <summary>
        /// Shows the current charge count as plain text.
        /// </summary>
        public void UpdateChargesText()
        {
            chargesText.text = string.Format("{0}", ShockwaveCharges.ToString());
        }

        /// <summary>
        /// Runs the callback after the Yielders.Get wait; the Apply methods use it to restore
        /// modifiers.
        /// </summary>
        private IEnumerator Wait(float duration, Action callback)
        {
            yield return Yielders.Get(duration);

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Current shake amplitude, 0 when idle; ShakeCamera compares new requests against it.
        /// </summary>
        private float relativeMagnitude = 0f;
        /// <summary>
        /// Rest position that is restored when a shake ends.
        /// </summary>
        private Vector3 cameraPos;
        private Coroutine shakeRoutine;

        /// <summary>
        /// Scales intensity by 1/100 and ignores requests weaker than the current amplitude. A
        /// running shake is replaced, and its amplitude is added to half the new intensity.
        /// cameraPos is captured only while shakeRoutine is null, so a position taken mid-shake
        /// never becomes the rest point. Intensity 1 with no shake running starts at magnitude
        /// 0.005.
        /// </summary>
        public void ShakeCamera(float duration, float intensity)
        {
            intensity = intensity / 100f;

            //if a new shake intensity is lower than the one currently applied, ignore it.
            if (intensity < relativeMagnitude)
            {
                return;
            }
            else if (shakeRoutine != null)
            {
                StopCoroutine(shakeRoutine);
            }
            else
            {
                cameraPos = Camera2D.transform.localPosition;
            }

            shakeRoutine = StartCoroutine(CameraShake(duration, intensity / 2f + relativeMagnitude));
        }

        /// <summary>
        /// Amplitude falls linearly from twice the magnitude to the magnitude over the duration: a
        /// magnitude of 0.005 gives offsets within ±0.01 at the start and ±0.005 at the end. Each
        /// frame sets a fresh random x and y and keeps z; at the end, the rest position and zero
        /// amplitude are restored.
        /// </summary>
        private IEnumerator CameraShake(float duration, float magnitude)
        {
            var t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;

                relativeMagnitude = magnitude * ((t / duration) * -1 + 2);

                Camera2D.transform.localPosition = new Vector3(UnityEngine.Random.Range(-relativeMagnitude, relativeMagnitude),
                    UnityEngine.Random.Range(-relativeMagnitude, relativeMagnitude), Camera2D.transform.localPosition.z);

                yield return null;
            }

            Camera2D.transform.localPosition = cameraPos;
            relativeMagnitude = 0f;
        }
    }
}
