/*
 * Turns a click on a RawImage into a position in its texture's pixels and hands it to the linked
 * panel's map selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RenderTextureDisplay : MonoBehaviour, IPointerClickHandler
{
	Texture renderTexture;
	public Jalnovio.BasePanel panel;

	void Awake()
	{
		renderTexture = GetComponent<RawImage>().texture;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Vector2 localCursor = GetLocalCursor(eventData);

		if(panel!=null)
			((IMapDisplay)panel).SelectItem(localCursor);

	}

	private Vector2 GetLocalCursor(PointerEventData eventData)
	{
		Vector2 localCursor;
		RectTransform rawImage = GetComponent<RectTransform>();
		var pos = eventData.position;
		// If the point cannot be mapped into the rectangle, the panel still receives (0,0).
		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rawImage, pos, eventData.pressEventCamera, out localCursor))
			return Vector2.zero;
		int mX = (int)localCursor.x;
		int mY = (int)localCursor.y + (int)(rawImage.rect.height / 2); // move by halves, because position x and y is between -halfY ..halfY
		// take into account current resolution 
		float xr = (rawImage.rect.width / renderTexture.width);
		float yr = (rawImage.rect.height / renderTexture.height);
		
		// Only y is shifted by half the height before scaling; e.g. a 512x512 rect over a 256x256
		// texture gives ratio 2, so local (100, 0) becomes (50, 128).
		return new Vector2(mX / xr, mY / yr);
	}
}
