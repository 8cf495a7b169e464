/*
 * Runs a progress panel: Show sets the title, empties the bar and picks a 160- or 110-high layout
 * depending on whether the cancel button shows; ShowProgress widens the bar; Hide moves the panel
 * 1000 units up and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressDialog : MonoBehaviour {
	public RectTransform DialogRect;
	public RectTransform BarEdge;
	public RectTransform BarRect;
	public Text DialogText;
	public Button CancelButton;

	public void Show(string Title, bool WithCancel = false) {
		this.DialogText.text = Title;
		this.BarRect.sizeDelta = new Vector2(0f, this.BarRect.sizeDelta.y);
		this.DialogRect.anchoredPosition = new Vector2(0f, 0f);
		this.DialogRect.gameObject.SetActive(true);
		if (WithCancel) {
			this.DialogRect.sizeDelta = new Vector2(560f, 160f);
			this.CancelButton.gameObject.SetActive(true);
		} else {
			this.DialogRect.sizeDelta = new Vector2(560f, 110f);
			this.CancelButton.gameObject.SetActive(false);
		}
	}

	public void ShowProgress(float Value) {
		// Value runs from 0 to 1 and scales the edge width less a 10-unit margin; an edge 510 wide
		// at 0.5 gives a bar 250 wide.
		this.BarRect.sizeDelta = new Vector2((this.BarEdge.rect.width-10f)*Value, this.BarRect.sizeDelta.y);
	}

	public void Hide() {
		this.DialogRect.anchoredPosition = new Vector2(0f, 1000f);
		this.DialogRect.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
