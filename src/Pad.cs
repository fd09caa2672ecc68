/*
 * Drives one falling tile in a column. While isMoving is set, each frame places the pad above
 * PadsManager's perfect area by the time left until tileData.time multiplied by the pad speed.
 * Once it drops below the deadline it reports to PadsManager.OnPadFinished. An unpressed pad that
 * PadsManager reports as passing fires onMiss. Press fires onPress; for coins it first runs a
 * catch animation that finishes the pad when it ends. Reset prepares a pad for reuse, and
 * Highlight and Unhighlight crossfade between the style sprite and the white pad.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;

public class Pad : MonoBehaviour
{
    public Style style;
    public bool isMoving;
    public SpriteRenderer pressEffect;
    public SpriteRenderer whitePad;
    public bool isHighlighted;

    BoxCollider2D collider;
    
    /// <summary>
    /// This flag is set while music time is before the tile time, so the debug check pauses the
    /// editor once, at the moment the tile passes its perfect time.
    /// </summary>
    bool _checksForPrecision;

    [HideInInspector] public int column;
    [HideInInspector] public int index;

    /// <summary>
    /// Both Press and CheckMiss set this flag, so a pad is pressed or missed at most once.
    /// </summary>
    [HideInInspector] public bool wasPressed;

    [HideInInspector] public TileData tileData;

    public Action<Pad> onPress;
    public Action<Pad> onMiss;

    public bool IsPrecisionCheckEnabled
    {
        get { return PadsManager.Instance.PausePadsOnPerfectTime; }
    }

    /// <summary>
    /// Gets the time (in seconds) tile be perfectly hit.
    /// </summary>
    public float TimeToPerfect
    {
        // The value is positive before the perfect moment and negative after it. It reads music
        // time from LevelController.
        get { return tileData.time - LevelController.Instance.MusicTime; }
    }

    /// <summary>
    /// Gets if the music time value passed by tile perfect time.
    /// </summary>
    public bool PassedByPerfectTime
    {
        // This check reads music time from PadsManager.
        get { return tileData.time <= PadsManager.Instance.MusicTime; }
    }

    UniqueAnimations pressAnimations;

    public enum Style
    {
        Blue,
        Green,
        Orange,
        Pink,
        Coin
    }

    [System.Serializable]
    public class StyleSprite
    {
        public Style style;
        public Sprite sprite;
    }

    public StyleSprite[] styleSprites;

    SpriteRenderer spriteRenderer;

    /// <summary>
    /// The coin flag overrides the color. Color names must match one of the four lowercase strings;
    /// any other value logs a warning and falls back to Blue.
    /// </summary>
    public static Style StyleFromTileData(TileData data)
    {
        if (data.isCoin)
            return Style.Coin;

        switch (data.color)
        {
            case "blue": return Style.Blue;
            case "green": return Style.Green;
            case "orange": return Style.Orange;
            case "pink": return Style.Pink;
            default: Debug.LogWarning("Invalid color \"" + data.color + "\". Returning blue."); return Style.Blue;
        }
    }

    void Awake()
    {
        collider = GetComponent<BoxCollider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();

        pressAnimations = UniqueAnimations.Create(gameObject);
    }

    void Start()
    {
        UpdateContent();
    }

    /// <summary>
    /// Resets the pad for reuse.
    /// </summary>
    public void Reset()
    {
        collider.enabled = true;

        isHighlighted = false;
        isMoving = true;
        wasPressed = false;
        // The press effect is moved back under this pad, hidden, and reset to 0.7 scale and 40%
        // white alpha.
        pressEffect.transform.MoveToParentAndReset(transform);
        pressEffect.gameObject.SetActive(false);
        pressEffect.transform.localScale = Vector3.one * 0.7f;
        pressEffect.color = Color.white.WithAlpha(0.4f);
    }

    /// <summary>
    /// Highlits the pad by displaying the white pad sprite.
    /// </summary>
    public void Highlight(bool animated = true)
    {
        // Coin tiles are never highlighted, and a second call while highlighted does nothing.
        if (isHighlighted || tileData.isCoin) { return; }

        isHighlighted = true;

        // Killing running fades stops an unfinished Unhighlight crossfade from fighting this one.
        whitePad.DOKill();
        spriteRenderer.DOKill();

        if (animated)
        {
            whitePad.enabled = true;
            whitePad.color = new Color(1, 1, 1, 0);
            whitePad.DOFade(1, 0.5f).SetEase(Ease.InOutCubic);

            spriteRenderer.enabled = true;
            spriteRenderer.color = Color.white;
            spriteRenderer.DOFade(0, 0.5f).SetEase(Ease.InOutCubic);
        }
        else 
        {
            whitePad.enabled = true;
            whitePad.color = Color.white;
            spriteRenderer.enabled = false;
        }
       
    }

    public void Unhighlight()
    {
        // Pressed pads and coins keep their current look.
        if (!isHighlighted || style == Style.Coin || wasPressed) { return; }

        isHighlighted = false;

        spriteRenderer.DOKill();
        whitePad.DOKill();

        spriteRenderer.enabled = true;
        spriteRenderer.color = new Color(1, 1, 1, 0);
        spriteRenderer.DOFade(1, 0.5f).SetEase(Ease.InOutCubic);

        whitePad.enabled = true;
        whitePad.color = Color.white;
        whitePad.DOFade(0, 0.5f).SetEase(Ease.InOutCubic);
    }

    /// <summary>
    /// Called when the pad is pressed.
    /// </summary>
    public void Press()
    {
        if (wasPressed) return;

        wasPressed = true;
        // Disabling the collider stops further touches from reaching a pressed pad.
        collider.enabled = false;

        if (style == Style.Coin)
        {
            // A caught coin stops following music time so the catch animation alone controls its
            // position. Other styles keep moving until UpdateMovement finishes them at the
            // deadline.
            isMoving = false;
            AnimateCatchCoin();
        }

        onPress?.Invoke(this);
    }

    /// <summary>
    /// Animates the coin when it hits the target position.
    /// </summary>
    void AnimateCatchCoin()
    {
        Vector3 origin = transform.localPosition;

        var newPos = transform.localPosition;
        // The coin shifts one unit along z for the length of the catch animation.
        newPos.z -= 1;
        transform.localPosition = newPos;

        spriteRenderer.DOFade(0, 0.4f).SetEase(Ease.InCirc);

        float moveY = 3f;

        float maxRadius = 0.4f;
        float maxAngle = Mathf.PI * 4;

        // The tween runs a parameter from 0 to 1 over 0.4 seconds. The coin rises 3 units while x
        // wobbles through two full sine turns, with the swing growing linearly up to 0.4. At t =
        // 0.375 the angle is 1.5π, so r = -1 × 0.375 × 0.4 = -0.15. At t = 0.5 the angle is 2π and
        // r is 0.
        DOTween.To(() => 0f, (time) => 
        {
            float angle = Mathf.Lerp(0f, maxAngle, time);
            float r = Mathf.Sin(angle) * (angle / maxAngle) * maxRadius;

            transform.localPosition = new Vector3(
                origin.x + r , 
                origin.y + moveY * time, 
                transform.localPosition.z);
        }, 1, 0.4f).SetEase(Ease.OutQuint).OnComplete(() => 
        {
            PadsManager.Instance.OnPadFinished(this);
        }).Play();
    }

    public Sprite FindSprite(Style style)
    {
        // This expects styleSprites to hold an entry for the requested style. If several match,
        // the first one wins.
        return styleSprites.FirstOrDefault(x => x.style == style).sprite;
    }

    /// <summary>
    /// Updates the displayed sprite from the current style.
    /// </summary>
    public void UpdateContent()
    {
        // The white pad replaces the style sprite only on a highlighted pad that is not a coin.
        bool showWhitePad = style != Style.Coin && isHighlighted;

        transform.localScale = Vector3.one * PadsManager.Instance.padScale;
        spriteRenderer.sprite = FindSprite(style);
        spriteRenderer.color = Color.white;
        spriteRenderer.enabled = !showWhitePad;

        whitePad.color = Color.white;
        whitePad.enabled = showWhitePad;
    }

    void Update()
    {
        // In auto-play, an unpressed pad presses its own column once PadsManager rates its timing
        // as perfect.
        if (LevelController.Instance.autoPlay && !wasPressed)
        {
            PadHitPrecision precision = PadsManager.Instance.CalculatePadPrecision(this);
            if (precision != null && precision.IsPerfect)
            {
                PadsManager.Instance.OnPressColumn(column);
            }
        }

        if (isMoving)
        {
            UpdateMovement();
        }
    }

    public void PositionOnOffset(float offset)
    {
        PadsManager padMgr = PadsManager.Instance;
        Transform perfectArea = padMgr.perfectArea;
            
        float x = transform.localPosition.x;
        float y = perfectArea.transform.localPosition.y + offset;
            
        transform.localPosition = new Vector3(x, y, transform.localPosition.z);
    }

    /// <summary>
    /// Moves the tile based on the music time.
    /// </summary>
    private void UpdateMovement()
    {
        PadsManager padMgr = PadsManager.Instance;
        Transform perfectArea = padMgr.perfectArea;

        // For example, a tile time of 10.0, a music time of 9.5 and a speed of 4 give an offset of
        // 2 units above the perfect area. The offset turns negative after the perfect time, so the
        // pad keeps falling.
        float offset = (tileData.time - padMgr.MusicTime) * padMgr.PadSpeed;

        // The same y is computed here to test against the deadline, because PositionOnOffset
        // returns nothing.
        float y = perfectArea.transform.localPosition.y + offset;

        PositionOnOffset(offset);

        if (y < PadsManager.Instance.Deadline)
        {
            PadsManager.Instance.OnPadFinished(this);
        }

        if (!wasPressed)
        {
            CheckMiss();
        }
    }

    void CheckMiss() 
    {
        bool passed = !wasPressed && PadsManager.Instance.IsPadPassingBy(this);
        if (!passed) { return; }

        onMiss?.Invoke(this);
        // Marking the pad as pressed stops onMiss from firing again on later frames.
        wasPressed = true;
    }

    private void UpdatePrecisionCheckDebug()
    {
        if (PassedByPerfectTime)
        {
            if (_checksForPrecision)
            {
                UnityEngine.Debug.Break();
                _checksForPrecision = false;
            }
        }
        else
        {
            _checksForPrecision = true;
        }
    }
}
