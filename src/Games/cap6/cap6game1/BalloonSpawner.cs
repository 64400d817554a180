/*
 * Spawns a balloon at once and then every spawnInterval seconds, at a random height on the left or
 * right edge, and sends it straight across to the opposite edge. Each balloon is announced through
 * BalloonSpawned and kept in a list until its OnDestroy fires. OnWin destroys the balloons still
 * listed and stops spawning.
 */
using System.Collections;
using System.Collections.Generic;
using EduUtils.Common;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap6.cap6game1
{
    public class BalloonSpawner : MonoBehaviour
    {
        public BalloonMovement balloonPrefab;
        public float spawnInterval = 2f;
        private Coroutine _spawnCoroutine;

        public event UnityAction<BalloonMovement> BalloonSpawned;
        
        void Start()
        {
            _spawnCoroutine = StartCoroutine(SpawnBalloons());
        }

        IEnumerator SpawnBalloons()
        {
            while (true)
            {
                SpawnBalloon();
                yield return new WaitForSeconds(spawnInterval);
            }
        }

        private List<GameObject> _spawnedBalloons = new List<GameObject>();
        void SpawnBalloon()
        {
            // The integer Random.Range excludes its upper bound, so this yields 0 or 1 and picks
            // either side with equal odds.
            float startX = Random.Range(0, 2) == 0 ? -11f : 11f;
            float startY = Random.Range(0.5f, 4f);
            Vector3 spawnPosition = new Vector3(startX, startY, 0);

            BalloonMovement balloon = Instantiate(balloonPrefab, spawnPosition, Quaternion.identity);
            // The target mirrors the start: a balloon starting at x = -11 heads for x = 11 at the
            // same height.
            float targetX = startX > 0 ? -11f : 11f;
            balloon.MoveTo(new Vector3(targetX, startY, 0));

            // Listeners get the balloon before the spawner subscribes, so their OnDestroy handlers
            // run before the list removal.
            BalloonSpawned?.Invoke(balloon);
            _spawnedBalloons.Add(balloon.gameObject);
            balloon.OnDestroy += OnBalloonDestroy;
        }

        private void OnBalloonDestroy(Transform target, bool selfDestroy)
        {
            _spawnedBalloons.Remove(target.gameObject);
        }

        public void OnWin()
        {
            foreach( var go in _spawnedBalloons )
            {
                Destroy(go);
            }
            // Uses the handle saved in Start, so OnWin must not run before Start.
            StopCoroutine(_spawnCoroutine);
        }
    }
}
