/*
 * Drives the arcade player: it reads stick input each frame, steers the rigidbody, fires
 * projectiles and charges and releases the spectral shockwave, and tracks health, lives and
 * invulnerability. Update runs GhostBlasterInput.Update, flips the sprite and then either runs the
 * shockwave or handles firing, while FixedUpdate turns the same input into velocity. A shockwave
 * stays active while the shockwave field is non-null; InitShockwave creates it and slows time, and
 * FireShockwave or a cancel clears it and restores time. Damage, SetInvulnerability and the
 * InvulnerabilityTime coroutine share the coroutine handle that marks the player invulnerable.
 */
using System;
using Lanmevia;
using System.Collections;
using TMPro;
using FMODUnity;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GhostBlasters
{
    
    public class Player : MonoBehaviour
    {

        /// <summary>
        /// OnEnable resets health to MAX_HEALTH and lives to StartLives; AddLives caps lives at
        /// MAX_LIVES and AddHealth caps health at MAX_HEALTH.
        /// </summary>
        public int health = 3;
        public int MAX_HEALTH = 3;
        public int lives = 3;
        public int MAX_LIVES = 5;
        public int StartLives = 3;
        /// <summary>
        /// Passed as the time argument to InvulnerabilityTime, which waits it out twice, so the
        /// window lasts about twice this value.
        /// </summary>
        public float invulnerabilityTime = 1.0f;

        public float Energy;
        public float MaxEnergy = 5.0f;
        [SerializeField] private float energyRegenSpeed = 2.5f;
        [Tooltip("Allow the user to fire every x seconds.")]
        public float FireDelaySeconds = 1.0f;
        [SerializeField]
        private float projectileEnergyCost = 0.25f;
        /// <summary>
        /// Caps shockwaveTimer and divides it, so shockwaveTimer / maxShockwaveTime is a charge
        /// fraction from 0 to 1.
        /// </summary>
        [SerializeField] private float maxShockwaveTime = 5f;
        /// <summary>
        /// Used both to scale the charge fraction down (as 1 / shockwaveIntervals) and to divide
        /// the eased size handed to SpectralShockwave.Scale.
        /// </summary>
        [SerializeField] private float shockwaveIntervals = 0.01f;
        /// <summary>
        /// Releasing the button before shockwaveTimer passes this value cancels the shockwave
        /// without detonating it.
        /// </summary>
        [SerializeField] private float shockwaveActivationTime = 0.75f;




        /// <summary>
        /// FixedUpdate adds acceleration along the normalized move direction, subtracts velocity
        /// times friction, and clamps the result to speed.
        /// </summary>
        public float acceleration = 40;
        public float friction = 20;
        public float speed = 1;

        private Rigidbody2D _rigidbody;
        private SpriteRenderer _renderer;

        /// <summary>
        /// Holds the processed stick values and shockwave button state that Player reads in Update
        /// and FixedUpdate.
        /// </summary>
        [System.Serializable]
        public class GhostBlasterInput
        {
            public AnimationCurve StickPrecision;
            public float MoveHorizontal = 0.0f;
            public float MoveVertical = 0.0f;
            public float AngleLeft = 0.0f;
            public float StrengthLeft = 0.0f;
            public float FireHorizontal = 0.0f;
            public float FireVertical = 0.0f;
            public float AngleRight = 0.0f;
            public float StrengthRight = 0.0f;
            public bool SpectralShockwaveInput = false;

            private GhostBlastersPlayerActions m_PlayerInput;
            /// <summary>
            /// When false, SpectralShockwaveInput is not refreshed; Update sets it back to true
            /// once the button reads as not pressed.
            /// </summary>
            public bool UpdateShockwaveInput = true;
            /// <summary>
            /// Resolved lazily from InputManager; if that yields null, a fresh binding set is
            /// created and then kept.
            /// </summary>
            public GhostBlastersPlayerActions PlayerInput
            {
                get
                {
                    if (m_PlayerInput == null)
                    {
                        m_PlayerInput = InputManager.Instance.PlayerInput.GhostBlastersPlayerActions;
                        if (m_PlayerInput == null)
                        {
                            m_PlayerInput = PlayerActions.CreateBindings().GhostBlastersPlayerActions;
                        }
                    }

                    return m_PlayerInput;
                }
            }

            public void Update()
            {
                // StickPrecision reshapes each raw axis value before any strength or angle is
                // worked out from it.
                MoveHorizontal = StickPrecision.Evaluate(PlayerInput.LeftStickHorizontal.Value);
                MoveVertical = StickPrecision.Evaluate(PlayerInput.LeftStickVertical.Value);
                FireHorizontal = StickPrecision.Evaluate(PlayerInput.RightStickHorizontal.Value);
                FireVertical = StickPrecision.Evaluate(PlayerInput.RightStickVertical.Value);

                // Magnitude of the reshaped stick, capped at 1; the square root is never negative,
                // so the lower bound has no effect.
                StrengthLeft = Mathf.Clamp(Mathf.Sqrt(MoveHorizontal * MoveHorizontal + MoveVertical * MoveVertical), -1.0f, 1.0f);
                // Below 0.1 the previous angle is kept. The angle is measured so that up is 0 and
                // it grows counterclockwise: right (1,0) gives 0 - 90 = -90, wrapped to 270; left
                // gives 90; down gives 180.
                if (StrengthLeft >= 0.1f)
                {
                    AngleLeft = -90.0f + Mathf.Atan2(MoveVertical, MoveHorizontal) * 180 / Mathf.PI;
                    if (AngleLeft < 0)
                    {
                        AngleLeft += 360;
                    }
                }


                StrengthRight = Mathf.Clamp(Mathf.Sqrt(FireHorizontal * FireHorizontal + FireVertical * FireVertical), -1.0f, 1.0f);
                if (StrengthRight >= 0.1f)
                {
                    AngleRight = -90.0f + Mathf.Atan2(FireVertical, FireHorizontal) * 180 / Mathf.PI;
                    if (AngleRight < 0)
                    {
                        AngleRight += 360;
                    }
                }


                // Latches the button state only while updating is enabled, so a cancelled
                // shockwave can't restart until the button has been released.
                if (UpdateShockwaveInput)
                {
                    SpectralShockwaveInput = PlayerInput.SpectralShockwave.IsPressed;
                }

                if (!PlayerInput.SpectralShockwave.IsPressed && !UpdateShockwaveInput)
                {
                    UpdateShockwaveInput = true;
                }


            }
        }

        /// <summary>
        /// Cached on first access so GetComponent runs only while the field is null.
        /// </summary>
        public Rigidbody2D Rigidbody
        {
            get
            {
                if (_rigidbody == null)
                {
                    _rigidbody = GetComponent<Rigidbody2D>();
                }

                return _rigidbody;

            }
        }

        public SpriteRenderer SpriteRenderer
        {
            get
            {
                if (_renderer == null)
                {
                    _renderer = GetComponent<SpriteRenderer>();
                }

                return _renderer;
            }
        }

        /// <summary>
        /// Registers this player with the game, refills health and lives, refreshes the HUD, and
        /// creates the FMOD shockwave event instance attached to the listener object.
        /// </summary>
        private void OnEnable()
        {
            GhostBlasterGame.Instance.PlayerScript = this;
            health = MAX_HEALTH;
            lives = StartLives;
            UpdateHealthText();
            UpdateLivesText();
            GhostBlasterGame.Instance.UpdateChargesText();
            audioEventInstance = RuntimeManager.CreateInstance(FMODEventReferenceShockwave);
            RuntimeManager.AttachInstanceToGameObject(audioEventInstance, Singleton<GameManager>.Instance.FMODListenerObject.transform);
        }

        /// <summary>
        /// Stops and releases the event instance when it is still valid, then clears the handle so
        /// a later isValid check fails.
        /// </summary>
        private void OnDisable()
        {
            if (audioEventInstance.isValid())
            {
                audioEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                audioEventInstance.release();

            }

            audioEventInstance.clearHandle();
        }

        public EventReference FMODEventReferenceShockwave;
        private FMOD.Studio.EventInstance audioEventInstance;

        /// <summary>
        /// FMOD parameter that is held at 0 while charging and set to 1 on detonation.
        /// </summary>
        private const string parameterName = "ghostblaster_explosion";


        public GhostBlasterInput Input;

        /// <summary>
        /// While paused nothing runs. Shockwave handling takes precedence over firing, so the fire
        /// timer does not advance while a shockwave is active.
        /// </summary>
        void Update()
        {
            if (GameManager.IsGamePaused)
            {
                return;
            }

            if (Input == null)
            {
                Input = new GhostBlasterInput();
            }


            if (ArcadeInteractable.IsPlayerPlaying)
            {
                Input.Update();

            }


            // The sprite flips only while the move stick is off zero; the fire direction decides
            // the flip when both sticks are in use.
            if (Input.StrengthLeft != 0.0f)
            {

                if (Input.StrengthRight != 0.0f)
                {
                    //fire has highest priority
                    SpriteRenderer.flipX = Input.FireHorizontal < 0.0f;
                }
                else
                {
                    SpriteRenderer.flipX = Input.MoveHorizontal < 0.0f;
                }

            }

            //check input and if in a position to fire weapons
            if (Input.SpectralShockwaveInput && !isShockwaveActive && GhostBlasterGame.ShockwaveCharges > 0)
            {
                //initiate shockwave
                InitShockwave();
            }

            if (isShockwaveActive)
            {
                // Charge fraction times shockwaveIntervals, taken from the timer before this
                // frame's increment; with timer 2.5, max 5 and intervals 0.01 this is 0.5 * 0.01 =
                // 0.005, whose integer part is 0.
                float tempShockwaveInterval = (float) shockwaveTimer / maxShockwaveTime / (1 / shockwaveIntervals) ;

                if (ArcadeInteractable.IsDebugMode) Debug.Log((int) tempShockwaveInterval);
                

                if (ArcadeInteractable.IsDebugMode) Debug.Log((int) tempShockwaveInterval <= 0 && (int) tempShockwaveInterval <= previousShockwaveInterval/2);
                //this is where the logic lies for the shockwave should it be active
                if (Input.SpectralShockwaveInput || ((int) tempShockwaveInterval <= 0 && shockwaveTimer <= shockwaveActivationTime))
                {
                    // Button released before shockwaveActivationTime: restores time scale, blocks
                    // the input latch, destroys the unfired wave and returns without using a
                    // charge.
                    if ((int)tempShockwaveInterval <= 0 && shockwaveTimer <= shockwaveActivationTime && !Input.SpectralShockwaveInput)
                    {
                        UnityEngine.Time.timeScale = 1f;
                        Input.UpdateShockwaveInput = false;
                        Destroy(shockwave.gameObject);
                        shockwave = null;
                        shockwaveTimer = 0;
                        previousShockwaveInterval = 0;
                        return;
                    }

                    //if shock wave button is being held, continue to scale up the wave
                    if ((int) tempShockwaveInterval > previousShockwaveInterval)
                    {
                        // Only records the highest whole interval reached; this value feeds
                        // nothing except the debug log.
                        previousShockwaveInterval = (int) tempShockwaveInterval;
                    }

                    // Advances in unscaled time so the 0.7 time scale set in InitShockwave doesn't
                    // slow charging; capped at maxShockwaveTime.
                    this.shockwaveTimer =
                        Mathf.Min(maxShockwaveTime,
                            this.shockwaveTimer + UnityEngine.Time.unscaledDeltaTime * GhostBlasterGame.WaveSpeedModifier);
                    // The whole part plus the eased fractional part of the interval value, divided
                    // by shockwaveIntervals, becomes the charge amount given to Scale.
                    shockwave.Scale(((int) tempShockwaveInterval + EasingFunctions.Ease(0, 1, tempShockwaveInterval - (int)tempShockwaveInterval, EasingFunctions.EaseFunction.EaseInCubic)) / shockwaveIntervals);
                    shockwave.SpriteRenderer.color =
                        shockwave.ColorPhaseGradient.Evaluate(shockwaveTimer / maxShockwaveTime);
                    
                    // Kept at 0 on every charging frame so the event plays its charging phase
                    // until FireShockwave sets 1.
                    audioEventInstance.setParameterByName(parameterName, 0);
                }
                else
                {

                    //otherwise detonate shockwave
                    this.FireShockwave(this.shockwaveTimer / maxShockwaveTime);
                   
                    // FireShockwave has already cleared the wave; the timers reset for the next
                    // charge, and the HUD shows the charge that Detonate used.
                    shockwaveTimer = 0;
                    previousShockwaveInterval = 0;
                    GhostBlasterGame.Instance.UpdateChargesText();

                }
            }
            else if (Input.StrengthRight != 0.0f)
            {
                // Scaled delta time, so firing slows along with the time scale. The first shot
                // comes only after the stick has been held for FireDelaySeconds.
                fireTimer += Time.deltaTime;

                if (IsFireAllowed)
                {
                    this.FireProjectile();
                    fireTimer = 0.0f;
                }

            }
            else if (fireTimer >= FireDelaySeconds)
            {

                fireTimer = 0.0f;
            }

        }

        /// <summary>
        /// True once fireTimer reaches FireDelaySeconds; Update resets the timer to 0 right after
        /// each shot.
        /// </summary>
        private bool IsFireAllowed =>
            fireTimer >= FireDelaySeconds;

        /// <summary>
        /// The shockwave reference doubles as the active flag, so every path that ends a shockwave
        /// must null it.
        /// </summary>
        private bool isShockwaveActive => shockwave != null;



        private float fireTimer = 0.0f;
        private float shockwaveTimer = 0.0f;
        public float shockwaveMovementMultiplier = 0.5f;
        private float previousShockwaveInterval = 0;

        /// <summary>
        /// A zero move vector normalizes to zero, so with no input no acceleration is added, and
        /// stick strength never changes the acceleration.
        /// </summary>
        private void FixedUpdate()
        {

            if (GameManager.IsGamePaused)
            {
                return;
            }

            Vector2 velocity = Rigidbody.velocity;
            velocity += new Vector2(Input.MoveHorizontal, Input.MoveVertical).normalized  * acceleration;
            velocity -= velocity * friction;
            // While a shockwave is active the top speed is speed times
            // shockwaveMovementMultiplier.
            velocity = Vector2.ClampMagnitude(velocity, isShockwaveActive ? this.speed * shockwaveMovementMultiplier : this.speed);
            Rigidbody.velocity = velocity;
        }

        public GameObject ProjectilePrefab;
        public GameObject ShockwavePrefab;

        /// <summary>
        /// Spawns the projectile at the player, then moves it under the player's parent so it
        /// doesn't follow the player afterwards.
        /// </summary>
        private void FireProjectile()
        {
            RuntimeManager.PlayOneShot("event:/various/ghostblasters/ghostblasters_shot", Singleton<GhostBlasterGame>.Instance.Arcade.transform.position);

            GameObject projectileInstance = Instantiate(ProjectilePrefab, transform);
            projectileInstance.transform.SetParent(transform.parent);
            // AngleRight uses the same up-is-zero convention as a z rotation, so the projectile's
            // local up, along which it travels, points the way the fire stick points.
            projectileInstance.transform.localEulerAngles = new Vector3(0f, 0f, Input.AngleRight);
            
        }

        private SpectralShockwave shockwave;

        /// <summary>
        /// The wave is parented to the player so it follows the player while charging.
        /// </summary>
        private void InitShockwave()
        {
            // Slows the game during charging; FireShockwave and the cancel branch in Update set it
            // back to 1.
            UnityEngine.Time.timeScale = 0.7f;
            GameObject shockwaveInstance = Instantiate(ShockwavePrefab, transform);
            shockwaveInstance.transform.SetParent(transform);
            shockwave = shockwaveInstance.GetComponent<SpectralShockwave>();
            
            // Calling release after start lets FMOD free the instance once playback ends, so the
            // handle can be invalid on a later shockwave and is created again here.
            if (!audioEventInstance.isValid())
            {
                audioEventInstance = RuntimeManager.CreateInstance(FMODEventReferenceShockwave);
                RuntimeManager.AttachInstanceToGameObject(audioEventInstance, Singleton<GameManager>.Instance.FMODListenerObject.transform);
            }
            audioEventInstance.start();
            audioEventInstance.release();
        }

        /// <summary>
        /// chargeAmount is shockwaveTimer / maxShockwaveTime. Detonate spends the charge and
        /// destroys the wave; clearing the reference ends the active state.
        /// </summary>
        private void FireShockwave(float chargeAmount)
        {
            UnityEngine.Time.timeScale = 1f;
            shockwave.Detonate(chargeAmount);
            shockwave = null;
            audioEventInstance.setParameterByName(parameterName, 1.0f);
        }

        /// <summary>
        /// Runs on each physics step of contact with an enemy; the invulnerability window is what
        /// keeps this from dealing damage on every step.
        /// </summary>
        private void OnCollisionStay2D(Collision2D collision)
        {
            if (isInvulnerable)
            {
                return;
            }
            if (collision.gameObject.GetComponent<Enemy>() != null)
            {
                Damage();
                GhostBlasterGame.Instance.ShakeCamera(0.75f, 2.5f);
            }
        }

        /// <summary>
        /// Has no effect while invulnerable. A lethal hit with lives left spends a life; with none
        /// left it ends the game.
        /// </summary>
        public void Damage(int amount = 1)
        {
            if (isInvulnerable)
            {
                return;
            }
            health -= amount;
            
            if(health <= 0)
            {
                // Lives are checked before they are taken, so a player with 1 life who reaches 0
                // health goes on with 0 lives and full health; the game ends only at the next
                // lethal hit.
                if(lives > 0)
                {
                    lives--;
                    health = MAX_HEALTH;
                    UpdateLivesText();
                    //start up a game fresh after losing a life
                    GhostBlasterGame.Instance.nextWaveCoroutine = GhostBlasterGame.Instance.StartCoroutine(GhostBlasterGame.Instance.RestartWave());
                    // After losing a life the invulnerability window runs without the red tint.
                    SetInvulnerability(invulnerabilityTime, false);
                    UpdateHealthText();
                    return;
                }
                else
                {
                    // At game over, health is left at or below zero and no invulnerability starts.
                    if(GhostBlasterGame.Instance.IsGameRunning)
                    {
                        GhostBlasterGame.Instance.StopGame(true);
                        GhostBlasterGame.Instance.OpenMenu();
                    }

                    return;
                }
            }

            UpdateHealthText();
            // An ordinary hit tints the sprite red for the invulnerability window.
            SetInvulnerability(invulnerabilityTime);
        }

        /// <summary>
        /// Clamped only at MAX_HEALTH.
        /// </summary>
        public void AddHealth(int amount = 1)
        {
            health = Mathf.Min(MAX_HEALTH, health + amount);
            UpdateHealthText();
        }

        /// <summary>
        /// Clamped only at MAX_LIVES.
        /// </summary>
        public void AddLives(int amount = 1)
        {
            lives = Mathf.Min(MAX_LIVES, lives + amount);
            UpdateLivesText();
        }

        private void UpdateHealthText()
        {
            GhostBlasterGame.Instance.healthText.text = $"{health.ToString()}";
        }

        private void UpdateLivesText()
        {
            GhostBlasterGame.Instance.livesText.text = $"{lives.ToString()}";
        }


        private Coroutine invulnerabilityCoroutine = null;
        private float invulnerabilityTimer = 0;
        
        /// <summary>
        /// Stops any running window and starts a new one; the stopped coroutine's remaining timer
        /// is carried into the new one.
        /// </summary>
        private void SetInvulnerability(float time, bool setColor = true)
        {
            if (isInvulnerable)
            {
                StopCoroutine(invulnerabilityCoroutine);
            }
            invulnerabilityCoroutine = StartCoroutine(InvulnerabilityTime(time, setColor));
        }

        /// <summary>
        /// Invulnerable exactly while the coroutine handle is set; the coroutine clears it as its
        /// last step.
        /// </summary>
        private bool isInvulnerable => invulnerabilityCoroutine != null;
        
        /// <summary>
        /// Counts invulnerabilityTimer down frame by frame, then waits time again in scaled
        /// seconds, so time 1.0 gives about 2 seconds of invulnerability before the tint is
        /// cleared.
        /// </summary>
        private IEnumerator InvulnerabilityTime(float time, bool setColor = true)
        {
            
            // Added rather than assigned, so 0.4 seconds left from a stopped window plus a new 1.0
            // gives 1.4.
            invulnerabilityTimer += time;
            
            if (setColor)
            {
                SpriteRenderer.color = Color.red;
            }
            
            while (invulnerabilityTimer > 0)
            {
                yield return null;
                invulnerabilityTimer -= UnityEngine.Time.deltaTime;
            }
            
            yield return new WaitForSeconds(time);
            invulnerabilityTimer = 0;
            
            if (setColor)
            {
                SpriteRenderer.color = Color.white;
            }

            invulnerabilityCoroutine = null;
            
        }


    }
}
