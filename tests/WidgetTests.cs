using UnityEngine;
using Xunit;

/// <summary>The NGUI widgets kept in src (UITexture, UITiledSprite, UIViewport).</summary>
public class WidgetTests {
	/// <summary>Sets the sprite's inner rect, which only subclasses reach.</summary>
	public class TiledProbe : UITiledSprite {
		public void SetInner (Rect r) { mInner = r; }
	}

	sealed class Geometry {
		public readonly BetterList<Vector3> verts = new BetterList<Vector3>();
		public readonly BetterList<Vector2> uvs = new BetterList<Vector2>();
		public readonly BetterList<Color> cols = new BetterList<Color>();
	}

	static Geometry Fill (UIWidget w) {
		Geometry g = new Geometry();
		w.OnFill(g.verts, g.uvs, g.cols);
		return g;
	}

	static Material Textured (int width, int height) {
		return new Material { mainTexture = new Texture { width = width, height = height } };
	}

	/// <summary>A tiled sprite showing the 32x32 top-left corner of a 64x64 texture, at the given scale.</summary>
	static TiledProbe Tiled (float scaleX, float scaleY, UIAtlas.Coordinates coordinates, Rect inner) {
		GameObject o = new GameObject();
		UIAtlas atlas = o.AddComponent<UIAtlas>();
		atlas.coordinates = coordinates;
		TiledProbe t = o.AddComponent<TiledProbe>();
		t.atlas = atlas;
		t.material = Textured(64, 64);
		t.SetInner(inner);
		t.transform.localScale = new Vector3(scaleX, scaleY, 1);
		return t;
	}

	static void Near (float x, float y, Vector3 v) {
		Assert.Equal(x, v.x, 3);
		Assert.Equal(y, v.y, 3);
	}

	static void Near (float x, float y, Vector2 v) {
		Assert.Equal(x, v.x, 3);
		Assert.Equal(y, v.y, 3);
	}

	static Transform Marker (float x, float y) {
		Transform t = new GameObject().transform;
		t.position = new Vector3(x, y, 10);
		return t;
	}

	static void RectIs (float x, float y, float w, float h, Rect r) {
		Assert.Equal(x, r.xMin, 3);
		Assert.Equal(y, r.yMin, 3);
		Assert.Equal(w, r.width, 3);
		Assert.Equal(h, r.height, 3);
	}

	[Fact]
	public void WidgetsFillTheirGeometryAndTheViewportFitsItsCamera () {
		TestWorld.Fresh();

		UITexture tex = new GameObject().AddComponent<UITexture>();
		tex.material = Textured(256, 128);
		tex.color = Color.red;
		Geometry q = Fill(tex);
		Assert.Equal(4, q.verts.size);
		Near(1, 0, q.verts[0]); Near(1, -1, q.verts[1]); Near(0, -1, q.verts[2]); Near(0, 0, q.verts[3]);
		Near(1, 1, q.uvs[0]); Near(1, 0, q.uvs[1]); Near(0, 0, q.uvs[2]); Near(0, 1, q.uvs[3]);
		Assert.Equal(Color.red, q.cols[3]);
		tex.transform.localPosition = new Vector3(10.4f, 3.6f, 0);
		tex.MakePixelPerfect();
		Assert.Equal(new Vector3(256, 128, 1), tex.transform.localScale);
		Assert.Equal(new Vector3(10, 4, 0), tex.transform.localPosition);

		// A 32-pixel tile on a 64x64 widget: two by two whole tiles.
		Geometry t = Fill(Tiled(64, 64, UIAtlas.Coordinates.Pixels, new Rect(0, 0, 32, 32)));
		Assert.Equal(16, t.verts.size);
		Near(0.5f, 0, t.verts[0]); Near(0.5f, -0.5f, t.verts[1]); Near(0, -0.5f, t.verts[2]); Near(0, 0, t.verts[3]);
		Near(0.5f, 1, t.uvs[0]); Near(0.5f, 0.5f, t.uvs[1]); Near(0, 0.5f, t.uvs[2]); Near(0, 1, t.uvs[3]);
		Near(1, -0.5f, t.verts[12]); Near(1, -1, t.verts[13]); Near(0.5f, -1, t.verts[14]);
		Near(0.5f, 0.5f, t.uvs[13]);

		// The viewport camera takes the screen rect between its markers; its size is fullSize times
		// the rect's height share.
		Camera source = new GameObject().AddComponent<Camera>();
		source.orthographic = true;                       // x ±8.33, y ±5 across the screen
		UIViewport vp = new GameObject().AddComponent<UIViewport>();
		vp.sourceCamera = source;
		vp.fullSize = 2;
		vp.topLeft = Marker(-5, 2.5f);                    // screen (160, 360)
		vp.bottomRight = Marker(5, -2.5f);                // screen (640, 120)
		Host.Frame();
		RectIs(0.2f, 0.25f, 0.6f, 0.5f, vp.camera.rect);
		Assert.Equal(1, vp.camera.orthographicSize, 3);
	}

	[Fact]
	public void TiledSpriteCropsTheLastRowAndColumnInEitherAtlasCoordinates () {
		TestWorld.Fresh();
		// 32 pixels on 80x48 is 0.4 by 2/3: three columns and two rows, the last of each cut in
		// half, in place and in UV. The same inner rect given in texture coordinates fills the same.
		Rect inPixels = new Rect(0, 0, 32, 32), inTexCoords = new Rect(0, 0.5f, 0.5f, 0.5f);
		foreach (Geometry g in new[] {
				Fill(Tiled(80, 48, UIAtlas.Coordinates.Pixels, inPixels)),
				Fill(Tiled(80, 48, UIAtlas.Coordinates.TexCoords, inTexCoords)) }) {
			Assert.Equal(24, g.verts.size);
			Near(1, 0, g.verts[8]); Near(0.8f, -2 / 3f, g.verts[10]);
			Near(0.25f, 1, g.uvs[8]); Near(0, 0.5f, g.uvs[10]);
			// Row two restarts at full width, cropped in height.
			Near(0.4f, -2 / 3f, g.verts[12]); Near(0.4f, -1, g.verts[13]);
			Near(0.5f, 1, g.uvs[12]); Near(0.5f, 0.75f, g.uvs[13]);
			Near(1, -1, g.verts[21]);
			Near(0.25f, 0.75f, g.uvs[21]);
		}
	}

	[Fact]
	public void ViewportFallsBackToTheMainCameraFollowsItsMarkersAndNeedsBoth () {
		TestWorld.Fresh();
		Camera main = new GameObject().AddComponent<Camera>();
		main.orthographic = true;
		main.tag = "MainCamera";
		UIViewport vp = new GameObject().AddComponent<UIViewport>();
		vp.topLeft = Marker(-25 / 3f, 5);                 // the screen's top-left corner
		vp.bottomRight = Marker(0, 0);                    // its centre
		Host.Frame();
		RectIs(0, 0.5f, 0.5f, 0.5f, vp.camera.rect);
		Assert.Equal(0.5f, vp.camera.orthographicSize, 3);

		vp.bottomRight.position = new Vector3(25 / 3f, -5, 10);
		Host.Frame();
		RectIs(0, 0, 1, 1, vp.camera.rect);
		Assert.Equal(1, vp.camera.orthographicSize, 3);

		vp.topLeft = null;
		vp.bottomRight.position = new Vector3(0, 0, 10);
		Host.Frame();
		RectIs(0, 0, 1, 1, vp.camera.rect);
	}
}
