// Small working replacement for the NGUI interface library: the widget classes the scripts use.
using UnityEngine;

/// <summary>Base of every drawn element: a colour, a material and the geometry it fills.</summary>
public class UIWidget : MonoBehaviour {
	public Color color = Color.white;
	private Transform mTrans;
	private Material mMat;

	public Transform cachedTransform {
		get {
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	public virtual Material material {
		get { return mMat; }
		set { mMat = value; }
	}

	public virtual Texture mainTexture {
		get { return material != null ? material.mainTexture : null; }
	}

	public virtual bool keepMaterial {
		get { return false; }
	}

	/// <summary>Rounds the position to whole pixels.</summary>
	public virtual void MakePixelPerfect () {
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.RoundToInt(pos.x);
		pos.y = Mathf.RoundToInt(pos.y);
		pos.z = Mathf.RoundToInt(pos.z);
		cachedTransform.localPosition = pos;
	}

	/// <summary>Adds the widget's vertices, UVs and colours; a plain widget has none.</summary>
	public virtual void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) {
	}
}

/// <summary>A widget showing one sprite of an atlas; mInner is the sprite's inner rect.</summary>
public class UISprite : UIWidget {
	public UIAtlas atlas;
	public string spriteName;
	protected Rect mInner;
}

public class UISlicedSprite : UISprite {
}

/// <summary>A sprite drawn filled to a share between 0 and 1.</summary>
public class UIFilledSprite : UISprite {
	public float fillAmount = 1f;
}

/// <summary>A text widget; what it shows is printed when it changes.</summary>
public class UILabel : UIWidget {
	private string mText = "";

	public string text {
		get { return mText; }
		set {
			if (value == null) value = "";
			if (mText != value) {
				mText = value;
				Host.output("label " + name + ": " + value);
			}
		}
	}
}

/// <summary>Holds the sprites' texture settings.</summary>
public class UIAtlas : MonoBehaviour {
	public enum Coordinates {
		Pixels,
		TexCoords
	}

	public Coordinates coordinates = Coordinates.Pixels;
	public float pixelSize = 1f;
}

/// <summary>Drags its target with the touch that started on it.</summary>
public class UIDragObject : MonoBehaviour {
	public Transform target;
}

/// <summary>A checkbox's state.</summary>
public class UICheckbox : MonoBehaviour {
	public bool isChecked;
}
