/*
 * Provides a pointer the player drags over hotspot colliders, working in two modes. In the normal
 * mode it follows the mouse, keeps the last 2D trigger it entered in currentTriggerCollider, pans
 * panObject when dragged near a screen edge, and pulses its image while highlighted. In
 * hiddenObjectMode its own collider and image are off. There a click raycasts for the collider
 * under the mouse, and dragging pans panObject directly or pinch-zooms it with two touches.
 * dragEnter, drag and clickTriggered share the dragging flag and lastPos.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ExaminePointer : MonoBehaviour {

	public UnityEvent triggerEnter2DEvent;
	public UnityEvent triggerExit2DEvent;

	public bool hiddenObjectMode;
	public GameObject panObject;
	public GameObject imageObject;
	public Color highlightColor;
	public Color highlightAltColor;
	public AnimationCurve highlightCurve;
	public bool dragging;
	public GameObject currentMouseObject;
	public Collider2D currentTriggerCollider;

	public float panSpeed = 10f;
	public Vector2 panPadding = Vector2.one * 0.25f;
	public float highlightTime = 0.5f;
	public float highlightScale = 1.5f;
	public float clickTriggerDistance = 0.1f;

	private Collider2D thisCollider;
	private Image image;
	private Color originalColor;
	private Vector3 originalScale;
	private Vector3 thisColliderOffset;

	private Vector3 lastPos;

	private void Awake() {
		image = imageObject.GetComponent<Image>();
		originalColor = image.color;
		originalScale = image.transform.localScale;
		thisCollider = GetComponent<BoxCollider2D>();
		// The offset is stored with x negated; clickTriggered adds it, scaled by 1.5, to the
		// pointer's screen position to find the point a click is measured from.
		thisColliderOffset = new Vector3(-thisCollider.offset.x, thisCollider.offset.y);

		// Deactivates itself once everything is cached, so it stays hidden until something enables
		// it.
		gameObject.SetActive(false);
	}

	private void OnEnable() {
		// Each enable resets color and scale, undoing an interrupted highlight. In
		// hiddenObjectMode it also disables the collider and makes the image transparent at once,
		// with duration 0.
		if (hiddenObjectMode) { thisCollider.enabled = false; }
		else { thisCollider.enabled = true; }
		image.color = originalColor;
		image.transform.localScale = originalScale;
		if (hiddenObjectMode) {
			image.CrossFadeAlpha(0, 0, true);
		}
		else {
			image.CrossFadeAlpha(1, 0, true);
		}
	}

	private void OnDisable() {
		currentTriggerCollider = null;
	}

	private void Update() {
		// Edge scrolling applies inside the outer panPadding fraction of the screen, with speed
		// growing linearly toward the edge. With padding 0.25 and the mouse at 10% of the width,
		// amt = (0.25 - 0.1) / 0.25 = 0.6, so panObject moves right at 0.6 * 10 = 6 units per
		// second.
		if (dragging && ! hiddenObjectMode) {
			float xPercentage = Input.mousePosition.x / Screen.width;
			float yPercentage = Input.mousePosition.y / Screen.height;

			if (xPercentage < panPadding.x) {
				float amt = (panPadding.x - xPercentage) / panPadding.x;
				panObject.transform.Translate(Vector3.right * Time.deltaTime * amt * panSpeed);
			}
			else if (xPercentage > 1f - panPadding.x) {
				float amt = (panPadding.x + xPercentage - 1f) / panPadding.x;
				panObject.transform.Translate(Vector3.left * Time.deltaTime * amt * panSpeed);
			}

			if (yPercentage < panPadding.y) {
				float amt = (panPadding.y - yPercentage) / panPadding.y;
				panObject.transform.Translate(Vector3.up * Time.deltaTime * amt * panSpeed);
			}
			else if (yPercentage > 1f - panPadding.y) {
				float amt = (panPadding.y + yPercentage - 1f) / panPadding.y;
				panObject.transform.Translate(Vector3.down * Time.deltaTime * amt * panSpeed);
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D other) {
		// The most recently entered trigger wins. An exit clears it only for that same collider,
		// so leaving an older overlap keeps the newer one.
		currentTriggerCollider = other;
        triggerEnter2DEvent.Invoke();
	}

	private void OnTriggerExit2D(Collider2D other) {
		if (currentTriggerCollider == other) {
			currentTriggerCollider = null;
        	triggerExit2DEvent.Invoke();
		}
	}

	public void clickTriggered() {
        if (dragging && ! hiddenObjectMode) { return; }

        if (hiddenObjectMode) {
        	// Picks the collider under the mouse with a 100-unit ray; a miss sets it to null.
        	Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        	RaycastHit2D hit = Physics2D.GetRayIntersection(ray, 100);
        	currentTriggerCollider = hit.collider;
        }
        else {
	        // Distance is measured as a fraction of screen height. On a 1000-pixel-high screen, a
	        // click 150 pixels away gives 0.15, beyond the default 0.1, so it becomes a drag; a
	        // click with no trigger also becomes a drag.
	        Vector3 mousePos = Camera.main.WorldToScreenPoint(transform.position) + thisColliderOffset * 1.5f;
	        float distance = (mousePos - Input.mousePosition).magnitude / Screen.height;
	        if (currentTriggerCollider == null || distance > clickTriggerDistance) {
	        	drag();
	        }
        }
    }

    public void drag() {
    	// The pinch ratio of current to previous finger distance has its deviation from 1 halved,
    	// so 1.2 scales by 1.1 and 0.8 by 0.9. The result is clamped on its x scale to 1.5 through
    	// 3, which sets all axes to the limit.
    	if (hiddenObjectMode && Input.touchCount == 2) {    // zooming for hidden object game
	        Touch tZero = Input.GetTouch(0);
	        Touch tOne = Input.GetTouch(1);

	        Vector2 tZeroLast = tZero.position - tZero.deltaPosition;
	        Vector2 tOneLast = tOne.position - tOne.deltaPosition;

	        float oldTouchDistance = (tZeroLast - tOneLast).magnitude;
	        float currentTouchDistance = (tZero.position - tOne.position).magnitude;

	        float deltaDistance = currentTouchDistance / oldTouchDistance;    // 1 = same, above 1 = zooming in, below 1 = zooming out
	        deltaDistance = (deltaDistance - 1f) * 0.5f + 1f;    // 0.5 = twice is slower

	        Vector3 origScale = panObject.transform.localScale;
	        panObject.transform.localScale = origScale * deltaDistance;
	        if (panObject.transform.localScale.x > 3.0f)    // clamp
	            panObject.transform.localScale = Vector3.one * 3.0f;
	        else if (panObject.transform.localScale.x < 1.5f)
	            panObject.transform.localScale = Vector3.one * 1.5f;
	    } else {
    		Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			mousePos.z = transform.position.z;
			// Hidden mode pans by the world-space mouse movement since lastPos; normal mode puts
			// the pointer on the mouse while keeping its own z.
			if (hiddenObjectMode) {
				panObject.transform.Translate(mousePos.x - lastPos.x, mousePos.y - lastPos.y, 0);
			}
			else {
	        	transform.position = mousePos;
	        }
	        lastPos = mousePos;
	    }
        // Set in both branches; ExaminePanel reads it to treat the click as a drag.
        dragging = true;
    }

    public void dragEnter() {
    	// Seeds lastPos so the first hidden-mode drag step measures from where the drag began.
    	dragging = true;
    	Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
    	lastPos = mousePos;
    }

    public void dragExit() {
    	dragging = false;
    }

    public void highlight() {
    	if (! isActiveAndEnabled) { return; }

    	if (hiddenObjectMode) { return; }
    	// Repeating pulse: grow to highlightScale with highlightColor, shrink back with
    	// highlightAltColor after highlightTime + 0.1, and restart after highlightTime * 2 + 0.2
    	// (0.6 s and 1.2 s with the default 0.5). StopAllCoroutines ends any earlier cycle first.
    	StopAllCoroutines();
    	highlightOnce();
    	BBAnimationHelper.playAfterDelay(this, highlightTime + 0.1f, highlightAltOnce);
    	BBAnimationHelper.playAfterDelay(this, highlightTime * 2f + 0.2f, highlight);
    }

    public void unhighlight() {
    	if (! isActiveAndEnabled) { return; }

    	if (hiddenObjectMode) { return; }
    	// Cancels the pulse loop and eases scale and color back to their cached originals.
    	StopAllCoroutines();
    	unhighlightOnce();
    }

    public void highlightOnce() {
    	if (! isActiveAndEnabled) { return; }
    	// Each step starts from the current scale and color, so an interrupted step carries on
    	// without a jump.
    	Vector3 startScale = image.transform.localScale;
    	Color startColor = image.color;
    	BBAnimationHelper.lerpMe(this, highlightTime, delegate(float a) {
			image.transform.localScale = startScale + (originalScale * highlightScale - startScale) * a;
    		image.color = startColor + (highlightColor - startColor) * a;
    	}, null, highlightCurve);
    }

    public void highlightAltOnce() {
    	if (! isActiveAndEnabled) { return; }
		Vector3 startScale = image.transform.localScale;
    	Color startColor = image.color;
    	BBAnimationHelper.lerpMe(this, highlightTime, delegate(float a) {
			image.transform.localScale = startScale + (originalScale - startScale) * a;
    		image.color = startColor + (highlightAltColor - startColor) * a;
    	}, null, highlightCurve);
    }

    public void unhighlightOnce() {
    	if (! isActiveAndEnabled) { return; }
    	Vector3 startScale = image.transform.localScale;
    	Color startColor = image.color;
    	BBAnimationHelper.lerpMe(this, highlightTime, delegate(float a) {
			image.transform.localScale = startScale + (originalScale - startScale) * a;
    		image.color = startColor + (originalColor - startColor) * a;
    	}, null, highlightCurve);
    }
}
