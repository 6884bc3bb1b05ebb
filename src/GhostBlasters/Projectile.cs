/*
 * Moves a fired projectile along its local up axis, removes it after three seconds, damages and
 * pushes back enemies it touches, and leaves an impact effect on anything else. Its sprite is
 * chosen each frame from the game's blaster damage modifier.
 */
using Lanmevia;
using UnityEngine;

namespace GhostBlasters
{
    public class Projectile : MonoBehaviour
    {
        [Space]
        public float Speed = 10.0f;

        public int Damage = 1;

        [SerializeField] private Sprite _laserShotSprite;

        [SerializeField] private Sprite _plasmaBlastSprite;

        private float lifeTimer = 0;
        private const float LIFETIME = 3;

        [SerializeField] private SpriteRenderer _renderer;

        public GameObject hitWallPrefab;

        void Update()
        {
            if (GameManager.IsGamePaused)
            {
                return;
            }
            
            CheckSprite();
            
            // Speed is in units per second along the rotation that FireProjectile set, scaled by
            // the game's blaster speed modifier.
            transform.Translate(new Vector3(0.0f, Speed * GhostBlasterGame.BlasterSpeedModifier * Time.deltaTime, 0.0f));

            lifeTimer += Time.deltaTime;
            if (lifeTimer >= LIFETIME)
            {
                DestroySelf();
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // On the Obstacle layer the collider is expected to carry an Enemy component, which is
            // read without a null check.
            if (other.gameObject.layer == LayerMask.NameToLayer("Obstacle"))
            {
                Enemy otherEnemy = other.GetComponent<Enemy>();
                // Damage is scaled and rounded, e.g. 1 * 1.5 = 1.5 rounds to 2; the knockback is
                // half a unit along the direction from projectile to enemy.
                otherEnemy.Damage(Mathf.RoundToInt(Damage * GhostBlasterGame.BlasterDamageModifier));
                otherEnemy.Knockback(((otherEnemy.transform.position - transform.position).normalized / 2.0f));
            }
            else
            {
                GhostBlasterGame.Instance.CreateExplosion(hitWallPrefab, transform.position, transform.rotation, 1f,0.1f);
            }
            
            DestroySelf();
        }

        /// <summary>
        /// The plasma sprite shows whenever the damage modifier is above 1, and it changes as soon
        /// as the modifier changes.
        /// </summary>
        void CheckSprite()
        {
            if (GhostBlasterGame.BlasterDamageModifier > 1 && _renderer != null)
            {
                _renderer.sprite = _plasmaBlastSprite;
            }
            else if (_renderer != null)
            {
                _renderer.sprite = _laserShotSprite;
            }
        }

        private void DestroySelf()
        {
            Destroy(gameObject);
        }


    }
}
