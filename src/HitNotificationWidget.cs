/*
 * Places a hit marker on the screen toward a hit's world position and runs it through a timed life
 * cycle. SetCamera must be called before Start, which reads the camera. Start computes the
 * marker's place from the camera-space direction to the hit, adds random jitter and a random tilt,
 * and activates the children. While not fading, Update counts down duration and calls onTimeout
 * once when it runs out. Show fades alpha in from zero. Hide fades it out, then deactivates the
 * children, waits delayBeforeDestroy seconds, calls onRemove and destroys the object.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[ExecuteInEditMode]
public class HitNotificationWidget : MonoBehaviour
{
	public float duration = 0.3f;

	public float positionRandomRange = 10f;

	public float rotationRandomRange;

	public float fadeInDuration = 0.3f;

	public float fadeOutDuration = 0.3f;

	public float delayBeforeDestroy = 1f;

	public UIWidget alphaTarget;

	public Vector3 positionOnScreen = Vector3.zero;

	[HideInInspector]
	public Vector3 hitSourcePosition = default(Vector3);

	[HideInInspector]
	private Camera _camera;

	[HideInInspector]
	public Action<GameObject> onTimeout;

	[HideInInspector]
	public Action<GameObject> onRemove;

	private bool _visible;

	private bool _fadeIn;

	private bool _fadeOut;

	public void SetCamera(Camera cam)
	{
		this._camera = cam;
	}

	public void Start()
	{
		if (this.duration <= 0f)
		{
			DDebug.LogError("Invalid duration value. Value must be a value greater than 0.", LogTags.defaultTag);
		}
		Transform cameraTransform = this._camera.transform;
		Vector3 direction = cameraTransform.InverseTransformDirection(this.hitSourcePosition - cameraTransform.position);
		Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * this.positionRandomRange;
		direction.x /= (float)Screen.width;
		direction.y /= (float)Screen.height;
		direction.y += randomOffset.y / (float)Screen.height;
		direction.z = 0f;
		// Normalizing the flattened direction puts it on the unit circle, so the viewport point
		// (d+1)/2 lies on an ellipse that touches all four screen edges. For example, a hit
		// straight to the right gives d=(1,0), viewport (1,0.5) and localPosition (width/2, 0).
		direction = direction.normalized;
		Vector2 viewportPosition = new Vector2((direction.x + 1f) * 0.5f, (direction.y + 1f) * 0.5f);
		this.positionOnScreen = new Vector3(viewportPosition.x * (float)Screen.width, viewportPosition.y * (float)Screen.height, 0f);
		base.transform.localPosition = new Vector3((viewportPosition.x - 0.5f) * (float)Screen.width, (viewportPosition.y - 0.5f) * (float)Screen.height, 0f);
		Quaternion rotation = default(Quaternion);
		rotation.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * this.rotationRandomRange);
		base.transform.rotation = rotation;
		this.SetVisible(true);
	}

	public void Update()
	{
		if (this._fadeIn)
		{
			this.alphaTarget.alpha += Time.deltaTime / this.fadeInDuration;
			if (this.alphaTarget.alpha >= 1f)
			{
				this.alphaTarget.alpha = 1f;
				this._fadeIn = false;
			}
		}
		else if (this._fadeOut)
		{
			if (this.alphaTarget.alpha > 0f)
			{
				this.alphaTarget.alpha -= Time.deltaTime / this.fadeOutDuration;
				if (this.alphaTarget.alpha < 0f)
				{
					this.SetVisible(false);
				}
			}
			else
			{
				// This branch is reached once alpha is no longer above zero. delayBeforeDestroy
				// itself is counted down, so after this point it no longer holds its configured
				// value.
				this.delayBeforeDestroy -= Time.deltaTime;
				if (this.delayBeforeDestroy <= 0f)
				{
					this.onRemove.Invoke(base.gameObject);
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
		}
		else if (this.duration > 0f)
		{
			this.duration -= Time.deltaTime;
			if (this.duration <= 0f)
			{
				this.onTimeout.Invoke(base.gameObject);
			}
		}
	}

	public void Show()
	{
		this._visible = true;
		this.SetVisible(false);
		this.alphaTarget.alpha = 0f;
		this._fadeIn = true;
	}

	public void Hide()
	{
		this._fadeIn = false;
		this._fadeOut = true;
	}

	private void SetVisible(bool visible)
	{
		// The flag check makes repeated calls with the same value do nothing, so the children are
		// toggled only when the state changes.
		if (this._visible != visible)
		{
			this._visible = visible;
			foreach (Transform transform in base.transform)
			{
				transform.gameObject.SetActive(visible);
			}
		}
	}
}
