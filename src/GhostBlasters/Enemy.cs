/*
 * Drives one enemy ghost in a 2D arcade minigame. Each frame it homes toward the player at a speed
 * scaled by the current wave, and it removes itself once it leaves a square bound. Phantasm ghosts
 * fade and slow down while the player's input points toward them. Damage and knockback come from
 * outside calls, and every removal goes through DestroySelf, which unregisters the ghost from the
 * shared game state.
 */
using System.Collections.Generic;
using UnityEngine;
using Lanmevia;
using Lanmevia.CommonExtensions;

namespace GhostBlasters
{
    public class Enemy : MonoBehaviour
    {
        private enum GhostType
        {
            Shade,
            Ghost,
            Wraith,
            Phantasm,
            Boss
        }

        bool showPhantasmVariables { get { return ghostType == GhostType.Phantasm; } }

        /// <summary>
        /// Subtracted from the game's active-enemy count when this ghost is removed, so a ghost
        /// with a higher value counts for more.
        /// </summary>
        public int PowerLevel = 1;
        public float Speed = 3f;
        /// <summary>
        /// Only Phantasm ghosts change this, every frame, to PhantasmSpeedModifier or 1; every
        /// other type keeps it at 1.
        /// </summary>
        private float speedModifier = 1;
        public int Health = 1;

        [SerializeField]
        private int scoreValue = 125;
        [SerializeField]
        private int changePerNWaves = 3;
        [SerializeField]
        private float waveSpeedUpMod = 0.1f;

        [SerializeField]
        private GhostType ghostType = GhostType.Ghost;
        [SerializeField]
        private float PhantasmSpeedModifier = 0.5f;
        [SerializeField]
        private float PhantasmOpacityModifier = 0.2f;

        private float angle;

        /// <summary>
        /// Checked against localPosition, so the bound is relative to the parent transform.
        /// </summary>
        private const float SCREEN_BOUND_SIZE = 2.1f;

        [HideInInspector]
        public GameObject explosionObject;

        private SpriteRenderer _renderer;
        private SpriteRenderer SpriteRenderer { get { if (_renderer == null) { _renderer = GetComponent<SpriteRenderer>(); } return _renderer; } }
        private Rigidbody2D _rigidbody;
        private Rigidbody2D Rigidbody { get { if (_rigidbody == null) { _rigidbody = GetComponent<Rigidbody2D>(); } return _rigidbody; } }
        Color color;
        bool destroyed;

        void Start()
        {
            // The original color is cached so the Phantasm branch can restore full opacity after
            // fading.
            color = SpriteRenderer.color;
        }

        void Update()
        {
            if (GameManager.IsGamePaused)
            {
                return;
            }

            if (GhostBlasterGame.Instance.Player == null)
            {
                return;
            }

            if (ghostType == GhostType.Phantasm)
            {
                angle = Vector3.Angle(GhostBlasterGame.Instance.Player.transform.position - transform.position, Vector3.right);
                Vector2 dirNormalized;
                // When the fire stick has strength, the aim direction is compared with the
                // player-to-ghost direction; otherwise the move direction is used, and no input at
                // all gives 180 so the ghost stays visible.
                if (GhostBlasterGame.Instance.PlayerScript.Input.StrengthRight != 0)
                {
                    dirNormalized = (new Vector2(GhostBlasterGame.Instance.PlayerScript.Input.FireHorizontal, GhostBlasterGame.Instance.PlayerScript.Input.FireVertical));
                    angle = Vector2.Angle(dirNormalized.normalized, transform.position - GhostBlasterGame.Instance.Player.transform.position);
                }
                else
                {
                    dirNormalized = (new Vector2(GhostBlasterGame.Instance.PlayerScript.Input.MoveHorizontal, GhostBlasterGame.Instance.PlayerScript.Input.MoveVertical));
                    if (dirNormalized.magnitude > 0)
                    {
                        dirNormalized = (new Vector2(GhostBlasterGame.Instance.PlayerScript.Input.MoveHorizontal, GhostBlasterGame.Instance.PlayerScript.Input.MoveVertical));
                        angle = Vector2.Angle(dirNormalized.normalized, transform.position - GhostBlasterGame.Instance.Player.transform.position);
                    }
                    else
                    {
                        angle = 180;
                    }
                }
                // Vector2.Angle returns 0 to 180, so in effect this fades and slows the ghost
                // whenever the input points within 45 degrees of it.
                if (angle < 45 && angle > -45)
                {
                    SpriteRenderer.color = new Color(SpriteRenderer.color.r, SpriteRenderer.color.g, SpriteRenderer.color.b, PhantasmOpacityModifier);
                    speedModifier = PhantasmSpeedModifier;
                }
                else
                {
                    SpriteRenderer.color = color;
                    speedModifier = 1;
                }
            }

            if (transform.localPosition.x > SCREEN_BOUND_SIZE || transform.localPosition.x < -SCREEN_BOUND_SIZE ||
                transform.localPosition.y > SCREEN_BOUND_SIZE || transform.localPosition.y < -SCREEN_BOUND_SIZE)
            {
                // Gives no score and no shake. Unity defers Destroy, so the movement below still
                // runs this frame.
                DestroySelf(false, false);
            }

            Vector3 dir = (GhostBlasterGame.Instance.Player.transform.position - transform.position).normalized;
            // The wave bonus is added to the modifier. For example, with Speed 3, modifier 1 and a
            // bonus of 0.2, the ghost moves 3.6 units per second.
            transform.localPosition += dir * Speed * (speedModifier + CalculateWaveSpeedMod()) * Time.deltaTime;
            SpriteRenderer.flipX = dir.x < 0;
        }

        private float CalculateWaveSpeedMod()
        {
            // Wave 7 with changePerNWaves 3 gives integer division 2, times 0.1 for a bonus of
            // 0.2.
            return Mathf.Floor((int)GhostBlasterGame.Instance.wave / changePerNWaves) * waveSpeedUpMod;
        }

        void OnCollisionEnter2D(Collision2D collision)
        {

        }

        public void Damage(int damage = 1)
        {
            Health -= damage;
            if (Health <= 0)
            {
                // The sound and small explosion below still play on a killing blow, because the
                // object is only destroyed at the end of the frame.
                DestroySelf();
            }
            FMODUnity.RuntimeManager.PlayOneShot("event:/various/ghostblasters/ghostblasters_hit", GhostBlasterGame.Instance.Arcade.transform.position);
            GhostBlasterGame.Instance.CreateExplosion(explosionObject, transform.position, Quaternion.identity, 0.2f, 0.25f);
        }

        public void Knockback(Vector2 knockback)
        {
            Rigidbody.AddForce(knockback, ForceMode2D.Impulse);
        }

        public void DestroySelf(bool killedByPlayer = true, bool allowShake = true)
        {
            // Guards against a second call, for example a hit and an exit from the bound in the
            // same frame, which would award score and decrement the enemy count twice.
            if (destroyed)
            {
                return;
            }

            destroyed = true;
            GhostBlasterGame.Instance.CreateExplosion(explosionObject, transform.position, Quaternion.identity, 1f, 0.25f);
            if (allowShake)
            {
                GhostBlasterGame.Instance.ShakeCamera(0.5f, 1f);
            }

            var obj = GhostBlasterGame.Instance.ghostInstances.Find(x => x.gameObject == this.gameObject);
            GhostBlasterGame.Instance.ghostInstances.Remove(obj);
            GhostBlasterGame.Instance.amountOfActiveEnemies -= PowerLevel;
            if (killedByPlayer)
            {
                // With a multiplier of 2, a scoreValue of 125 awards 250.
                GhostBlasterGame.Instance.Score += Mathf.RoundToInt(scoreValue * GhostBlasterGame.MultiplierScore);
            }
            Destroy(gameObject);
        }
    }
}
