/*
 * Drives a sideways-swipeable contact banner. Run slides it down to fGoalPoint and schedules an
 * automatic Dismiss. Update follows the first touch to drag it sideways while keeping a moving
 * average of per-frame movement; on release it opens the contact through scContactsHandler, flings
 * the banner away with Dismiss, or snaps it back to dialogStart. bTouched marks an active drag and
 * halts Run's descent and auto-dismiss, bDismissing keeps a second Dismiss from starting, and
 * bDone is false from Run until Dismiss finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
[Serializable]
public class Contents : MonoBehaviour
{
    public string Contact;
    public string Nick;
    public string PlayerID;
    public string Message;
    public string YourNick;
    public GameObject oSelectable;
    public EventSystem scEventSystem;
    public GameObject oOverlay;
    public Text uiMessage;
    public Image uiOverlay;
    public Image uiBase;
    public bool bDismissing;
    public bool bTouched;
    public Vector2 mouseStart;
    public Vector2 dialogStart;
    public float SwipeVelocity;
    public float[] sampledPosition;
    /// <summary>
    /// Length of the velocity window; it must be at least 1, since the newest delta is written at
    /// index Samples - 1.
    /// </summary>
    public int Samples = 3;
    /// <summary>
    /// Compared with the absolute averaged per-frame delta, so it is in anchored units per frame,
    /// not per second.
    /// </summary>
    public float VelocityThreshold;
    public float lastPosition;
    public Vector2 start;
    public bool bDone;
    public bool bMoved;
    public float totalMoved;
    public ContactsHandler scContactsHandler;
    /// <summary>
    /// Target anchored y for Run's slide-in, which counts as reached once y is within 0.5 above it.
    /// </summary>
    public float fGoalPoint;
    public Color bgColor;
    public virtual void Start()
    {
        this.bDone = true;
        this.sampledPosition = new float[this.Samples];
        // Captures the resting position that drags measure from and that snap-backs and Dismiss
        // return to.
        this.dialogStart = this.uiBase.rectTransform.anchoredPosition;
    }
    public virtual void Update()
    {
        if (Input.touchCount > 0)
        {
            // The three touch blocks form a small state machine on bTouched: a drag starts only on
            // Began while oSelectable is selected and no drag is active, and the move and release
            // steps act only while one is.
            if (this.scEventSystem.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    if (this.scEventSystem.currentSelectedGameObject == this.oSelectable && !this.bTouched)
                    {
                        // The drag offset comes from Input.mousePosition here and while moving;
                        // the sample buffer is cleared so an earlier drag's deltas don't enter
                        // this velocity.
                        this.mouseStart = Input.mousePosition;
                        this.totalMoved = 0;
                        this.SwipeVelocity = 0;
                        this.sampledPosition = new float[this.Samples];
                        this.bTouched = true;
                    }
                }
            }
        }
        if (Input.touchCount > 0)
        {
            if (this.scEventSystem.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Stationary)
                {
                    if (this.scEventSystem.currentSelectedGameObject == this.oSelectable && this.bTouched)
                    {
                        // Both values are read before the move below, so the sampled delta is this
                        // frame's movement and totalMoved lags one frame behind the banner.
                        this.lastPosition = this.uiBase.rectTransform.anchoredPosition.x;
                        this.totalMoved = Mathf.Abs(this.uiBase.rectTransform.anchoredPosition.x - this.dialogStart.x);
                        // Only x follows the finger; y is kept so a drag does not disturb Run's
                        // vertical placement.
                        this.uiBase.rectTransform.anchoredPosition = new Vector2(this.dialogStart.x + ((Vector2)Input.mousePosition - this.mouseStart).x, this.uiBase.rectTransform.anchoredPosition.y);
                        int i = 0;
                        this.SwipeVelocity = 0;
                        // Shifts the window left by one slot, dropping the oldest per-frame delta
                        // so the newest can go in the last slot, and sums the deltas that stay.
                        while (i < this.Samples - 1)
                        {
                            this.SwipeVelocity += this.sampledPosition[i + 1];
                            this.sampledPosition[i] = this.sampledPosition[i + 1];
                            i++;
                        }
                        this.sampledPosition[this.Samples - 1] = this.uiBase.rectTransform.anchoredPosition.x - this.lastPosition;
                        this.SwipeVelocity += this.sampledPosition[this.Samples - 1];
                        // Divides the window's sum by the sample count; with Samples = 3, a sum of
                        // 45 gives a velocity of 15.
                        this.SwipeVelocity /= this.Samples;
                    }
                }
            }
        }
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Canceled || Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                if (this.scEventSystem.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
                {
                    if (this.scEventSystem.currentSelectedGameObject == this.oSelectable && this.bTouched)
                    {
                        this.bTouched = false;
                        print("total moved: " + this.totalMoved);
                        // A release within 10 units of the start counts as a tap; this check and
                        // the velocity check are independent, so a short, fast flick can both open
                        // the contact and dismiss.
                        if (this.totalMoved < 10)
                        {
                            this.scContactsHandler.OpenContact(this.Contact, this.Nick, this.PlayerID, this.YourNick);
                        }
                        if (Mathf.Abs(this.SwipeVelocity) > this.VelocityThreshold && !this.bDismissing)
                        {
                            this.StartCoroutine(this.Dismiss(this.SwipeVelocity));
                        }
                        else
                        {
                            // Too slow to dismiss: x jumps straight back to dialogStart.x without
                            // animation.
                            this.uiBase.rectTransform.anchoredPosition = new Vector2(this.dialogStart.x, this.uiBase.rectTransform.anchoredPosition.y);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Repeats the release decision from Update's ended-touch branch, clearing bTouched without
    /// checking the touch, pointer or selected object.
    /// </summary>
    public virtual void ContentsButton()
    {
        this.bTouched = false;
        if (this.totalMoved < 10)
        {
            this.scContactsHandler.OpenContact(this.Contact, this.Nick, this.PlayerID, this.YourNick);
        }
        if (Mathf.Abs(this.SwipeVelocity) > this.VelocityThreshold && !this.bDismissing)
        {
            this.StartCoroutine(this.Dismiss(this.SwipeVelocity));
        }
        else
        {
            this.uiBase.rectTransform.anchoredPosition = new Vector2(this.dialogStart.x, this.uiBase.rectTransform.anchoredPosition.y);
        }
    }
    public virtual IEnumerator Run()
    {
        // Tints uiBase's first child, which must exist and carry an Image.
        this.uiBase.transform.GetChild(0).GetComponent<Image>().color = this.bgColor;
        this.bDone = false;
        this.bDismissing = false;
        // The uiOverlay image is hidden only when the overlay object was inactive; Dismiss later
        // shows that image again and hides the overlay object.
        if (!this.oOverlay.active)
        {
            this.oOverlay.active = true;
            this.uiOverlay.gameObject.active = false;
        }
        this.uiBase.gameObject.active = true;
        while (true)
        {
            // Covers a sixth of the remaining distance per 1/60 s frame, so the drop slows as it
            // nears fGoalPoint.
            this.uiBase.rectTransform.anchoredPosition = new Vector2(this.uiBase.rectTransform.anchoredPosition.x, this.uiBase.rectTransform.anchoredPosition.y + (-(this.uiBase.rectTransform.anchoredPosition.y - this.fGoalPoint) * 10 * Time.deltaTime));
            yield return null;
            // A touch stops the descent at once, and the line after the loop snaps y to
            // fGoalPoint.
            if (this.uiBase.rectTransform.anchoredPosition.y <= this.fGoalPoint + 0.5f || this.bTouched)
            {
                break;
            }
        }
        this.uiBase.rectTransform.anchoredPosition = new Vector2(this.uiBase.rectTransform.anchoredPosition.x, this.fGoalPoint);
        // After a five-second hold the banner leaves by itself at speed 10, unless a drag is under
        // way or a Dismiss has started.
        yield return new WaitForSeconds(5f);
        if (!this.bDismissing && !this.bTouched)
        {
            this.StartCoroutine(this.Dismiss(10f));
        }
    }
    /// <summary>
    /// Flings the banner sideways until it is two screen widths from the anchor, then resets and
    /// hides it; startSpeed's sign sets the direction.
    /// </summary>
    public virtual IEnumerator Dismiss(float startSpeed)
    {
        this.bDismissing = true;
        while (true)
        {
            // Each frame adds startSpeed plus a term growing with x, so the banner speeds up: at
            // 60 fps with startSpeed 10, x goes 0 to 10, then 10 + 10*10/60 + 10 ≈ 21.7.
            this.uiBase.rectTransform.anchoredPosition = new Vector2(this.uiBase.rectTransform.anchoredPosition.x + (this.uiBase.rectTransform.anchoredPosition.x * Mathf.Abs(startSpeed) * Time.deltaTime + startSpeed), this.uiBase.rectTransform.anchoredPosition.y);
            yield return null;
            if (Mathf.Abs(this.uiBase.rectTransform.anchoredPosition.x) >= Screen.width * 2)
            {
                break;
            }
        }
        // Restores both axes of dialogStart before hiding, so the next Run slides in from the
        // captured resting position.
        this.uiBase.rectTransform.anchoredPosition = this.dialogStart;
        this.bDone = true;
        this.uiOverlay.gameObject.active = true;
        this.uiBase.gameObject.active = false;
        this.oOverlay.active = false;
    }
    public virtual void Main()
    {
    }
}
