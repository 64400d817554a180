/*
 * Turns a GameObject into a rectangular hotspot. InitArea stores a metadata string and sizes a
 * transparent sprite and a matching 2D collider to a rect. Start hooks an added MouseEventSystem
 * and turns on move-event capture. Mouse-down, over and exit each raise the matching event with
 * the metadata, and over and exit tint the sprite grey or clear it. CaptureEvents gates all of
 * these. InitArea must run before any hover, because ShowOverlay uses the renderer that InitArea
 * creates.
 */
using UnityEngine;
using System;
using EduUtils.Events;

public class ClickablePageArea : MonoBehaviour {
    private Vector4 _overlayColorVector = new Vector4(0.25f, 0.25f, 0.25f, 0.25f);

    [SerializeField, ReadOnly]
    private string _metadata;

    public bool CaptureEvents = true;

    public event Action<string> OnAreaClick;

    public event Action<string> OnAreaOver;

    public event Action OnAreaExit;

    private SpriteRenderer _areaRenderer;

    public string Metadata {
        get { return _metadata; }
        private set { _metadata = value; }
    }


    public void Start() {
        gameObject.AddComponent<MouseEventSystem>().MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(this.OnBookAreaClick);
        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
    }

    public void InitArea(Rect rect, string metadata) {
        Metadata = metadata;
        transform.position = rect.center;

        String layerToRenderTo = "Default";
        // Sprite rects are in texture pixels, so the world-unit size is scaled by 100. With
        // Sprite.Create's default 100 pixels per unit, a 2 by 1 rect becomes a 200 by 100 pixel
        // sprite spanning 2 by 1 units.
        var sprite = Sprite.Create(Resources.Load<Texture2D>("Draw/rect"), new Rect(0, 0, rect.width * 100, rect.height * 100), new Vector2(.5f, .5f));
        _areaRenderer = gameObject.AddComponent<SpriteRenderer>();
        _areaRenderer.sprite = sprite;
        _areaRenderer.sortingLayerName = layerToRenderTo;
        _areaRenderer.sortingOrder = 1;
        // The sprite starts fully transparent and becomes visible only through ShowOverlay.
        _areaRenderer.color = Vector4.zero;

        //so it can receive click events
        var bc = gameObject.AddComponent<BoxCollider2D>();
        // The collider size is read from the renderer bounds, so the sprite must be assigned
        // first.
        bc.size = _areaRenderer.bounds.size;
    }

    void OnBookAreaClick(GameObject target, MouseEventType type) {
        if (type == MouseEventType.MOUSE_DOWN
        && CaptureEvents) {
            OnAreaClick?.Invoke(Metadata);
        }
        if (type == MouseEventType.OVER
        && CaptureEvents) {
            OnAreaOver?.Invoke(Metadata);
            ShowOverlay(true);
        }
        if (type == MouseEventType.EXIT
        && CaptureEvents) {
            OnAreaExit?.Invoke();
            ShowOverlay(false);
        }
    }

    public void ShowOverlay(bool show) {
        _areaRenderer.color = (show ? _overlayColorVector : Vector4.zero);
    }
}
