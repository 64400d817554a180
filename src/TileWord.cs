/*
 * Marks a word tile as found or not found: when found it shows the strike line, dims the letters
 * to half alpha and sets IsFound; Word is the GameObject's name.
 */
using UnityEngine;

public class TileWord : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] letterRenderers;
    [SerializeField] private GameObject truncatedLine;
    private readonly Color _truncatedColor = new Color(1f, 1f, 1f, 0.5f);

    public bool IsFound { get; set; }
    public string Word => name;

    public void SetActive(bool active)
    {
        truncatedLine.SetActive(active);

        foreach (var letterRenderer in letterRenderers)
        {
            letterRenderer.color = active ? _truncatedColor : Color.white;
        }

        IsFound = active;
    }
}
