using UnityEngine;
using UnityEngine.UI;
using December;

public class PictureRes : MonoBehaviour {
	public Texture2D Picture;

	public RawImage Thumb;
	public Text FilenameText;
	public string ShortName;
	public string FullName;

	public Toggle Selector;

	public void SetPicture(string filename) {
		// Starts at 2x2 and is resized by LoadImage. When the file is missing or cannot be read,
		// the texture is destroyed.
		Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		try {
			if (System.IO.File.Exists(filename)) {
				ShortName = System.IO.Path.GetFileName(filename);
				RectTransform rt = this.Thumb.rectTransform;
				byte[] bs = System.IO.File.ReadAllBytes(filename);
				t.LoadImage(bs);
				// Fits the image into a 100x90 box. For example, 200x100 gives a ratio of 2 and a
				// size of 100x50. The threshold 1.1111 is 100/90.
				float tratio = (float)t.width / t.height;
				if (tratio > 1.1111f) {
					rt.sizeDelta = new Vector2(100, 100/tratio);
				} else {
					rt.sizeDelta = new Vector2(100*tratio, 90);
				}
				this.FilenameText.text = string.Format("{0} * {1}\n{2}", t.width, t.height, ShortName);
				this.Picture = t;
				this.Thumb.texture = t;
			}
			else Destroy(t);
		} catch (System.Exception) {
			Destroy(t);
		}
	}

	public void OnPictureClick() {
		// Acts only when the resource picker is in select mode. It passes the short file name, not
		// the full path.
		if (DragManager.myResManager.ShortSelect) {
			MString ms = new MString(this.ShortName);
			DragManager.myResManager.HideSelect();
			(DragManager.myResManager.SelectFor as Picture).OnLoad(ms);
		}
	}
	public void ClearPicture() {
		// Destroys the texture but leaves Thumb and Picture pointing at it.
		Destroy(this.Picture);
	}

	// Start is called before the first frame update
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
