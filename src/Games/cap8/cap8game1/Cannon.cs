/*
 * Fires a projectile on each left click while canShoot is set; the letter game clears that flag
 * between rounds. The shot starts at spawnPoint and moves along the cannon's up direction at
 * projectileSpeed, not along its own fixed 30 degree rotation. It is removed after 2.5 seconds if
 * nothing destroys it first.
 */
using DG.Tweening;
using UnityEngine;

namespace Games.cap8.cap8game1
{
    public class Cannon : MonoBehaviour
    {
        [SerializeField]
        private float projectileSpeed = 2;
        [SerializeField]
        private Transform spawnPoint;
        [SerializeField]
        private Projectile projectilePrefab;

        public bool canShoot = true;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && canShoot)
            {
                var projectile = Instantiate(projectilePrefab, spawnPoint.position, Quaternion.Euler(0,0,30));
                MoveProjectile(projectile);
            }
        }

        private void MoveProjectile(Projectile projectile)
        {
            Vector2 dir = transform.up;
            projectile.rb.velocity = dir * projectileSpeed;

            Destroy(projectile.gameObject, 2.5f);
        }

    }
}
