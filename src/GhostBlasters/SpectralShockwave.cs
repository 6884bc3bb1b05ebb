/*
 * Grows with the player's charge and, when detonated, damages and knocks back every enemy in a
 * circle sized from its current scale. Player calls Scale each charging frame and Detonate once,
 * and Detonate spends one shockwave charge and destroys the object.
 */
using Lanmevia;
using GhostBlasters;
using UnityEngine;

namespace GhostBlasters
{
    public class SpectralShockwave : MonoBehaviour
    {
        public Gradient ColorPhaseGradient;
        
        public float MaxSize = 3;
        
        public int Damage = 1, HighDamage = 2;
        
        public int PixelsPerUnit = 15;

        private float startingScale;
        
        private SpriteRenderer _renderer;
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

        public LayerMask layerMask;
        
        public void Awake()
        {
            // Caches the prefab's initial x scale as the base that Scale adds to.
            startingScale = transform.localScale.x;
        }

        public void Scale(float chargeAmount)
        {
            // Grows linearly from the starting scale, e.g. starting scale 1, MaxSize 3 and charge
            // 0.5 give a uniform scale of 2.5.
            float size = startingScale + chargeAmount * MaxSize;
            transform.localScale = new Vector3(size, size, size);

        }
        
        public void Detonate(float chargeAmount)
        {

            // The time of the gradient's last color key is the charge threshold: only a charge
            // strictly above it deals HighDamage.
            int damage =
                    chargeAmount >
                    ColorPhaseGradient.colorKeys[ColorPhaseGradient.colorKeys.Length - 1].time
                        ? HighDamage
                        : Damage;

            // Radius is the x scale divided by PixelsPerUnit, doubled; a scale of 30 with 15
            // pixels per unit gives a radius of 4.
            Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position,
                (transform.localScale.x / PixelsPerUnit) * 2f, layerMask);
            
            foreach (Collider2D col in colliders)
            {
                if(col != null)
                {
                    Enemy enemy = col.GetComponent<Enemy>();

                    if (enemy != null)
                    {
                        

                        enemy.Damage(Mathf.RoundToInt(damage * GhostBlasterGame.WaveDamageModifier));
                        enemy.Knockback(((enemy.transform.position - this.transform.position).normalized));
                    }
                }
            }

            // Each detonation spends one charge here; Player only refreshes the charges text
            // afterwards.
            GhostBlasterGame.ShockwaveCharges--;
            
            Destroy(this.gameObject);
        }


    }
}
