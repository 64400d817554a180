/*
 * Walks the robot to a tree trunk and back with DOTween, showing the chosen tree sprite on the way
 * and firing one callback when it plants and another when it is home.
 */
using DG.Tweening;
using EduUtils.Visual;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Games.cap4.cap4game3
{
  public class PlantTreeRobot : MonoBehaviour
  {
    [SerializeField] private ObjectSequence treeSequence;
    [SerializeField] private GameObject treePrefab;

    private Vector3 startPos;

    private void Awake()
    {
      startPos = transform.position;
    }

    public void ProccessPlantTree(Vector3 trunk, int treeIndex, System.Action OnPlant, System.Action OnComplete)
    {
      treeSequence.gameObject.SetActive(true);
      treeSequence.setCurrentChildIndex(treeIndex);
      float offsetTrunkX = 3f;
      float offsetTrunkY = 0.5f;

      // move up
      transform.position = new Vector3(transform.position.x, trunk.y + offsetTrunkY, transform.position.z);
      transform.DOMoveX(trunk.x - offsetTrunkX, 1f).OnComplete(() =>
      {
        OnPlant?.Invoke();
        treeSequence.gameObject.SetActive(false);
        transform.DOMove(startPos, 1f).OnComplete(() => { OnComplete?.Invoke(); });
      });
    }
  }
}
