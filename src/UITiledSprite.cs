/*
 * Tiled NGUI sprite that repeats the atlas sprite's inner rectangle across the widget's unit area.
 * It emits one quad per tile, left to right and top to bottom, and shrinks the UVs of the last row
 * and column so partial tiles are clipped rather than squashed.
 */
using UnityEngine;

[ExecuteInEditMode, AddComponentMenu("NGUI/UI/Sprite (Tiled)")]
public class UITiledSprite : UISlicedSprite
{
    /// <summary>
    /// Rounds position and scale to whole units. Unlike UITexture, it does not call the base
    /// version.
    /// </summary>
    public override void MakePixelPerfect()
    {
        Vector3 localPosition = this.cachedTransform.localPosition;
        localPosition.x = Mathf.RoundToInt(localPosition.x);
        localPosition.y = Mathf.RoundToInt(localPosition.y);
        localPosition.z = Mathf.RoundToInt(localPosition.z);
        this.cachedTransform.localPosition = localPosition;
        Vector3 localScale = this.cachedTransform.localScale;
        localScale.x = Mathf.RoundToInt(localScale.x);
        localScale.y = Mathf.RoundToInt(localScale.y);
        localScale.z = 1f;
        this.cachedTransform.localScale = localScale;
    }
    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
    {
        Texture mainTexture = this.material.mainTexture;
        if (mainTexture == null)
        {
            return;
        }
        Rect inner = this.mInner;
        if (this.atlas.coordinates == UIAtlas.Coordinates.TexCoords)
        {
            // Atlases stored in texture coordinates are converted to pixels so the tile maths
            // below works in texels.
            inner = NGUIMath.ConvertToPixels(inner, mainTexture.width, mainTexture.height, true);
        }
        Vector2 scale = this.cachedTransform.localScale;
        float pixelSize = this.atlas.pixelSize;
        // Tile size as a fraction of the widget: an inner width of 32 pixels, a scale of 128 and a
        // pixelSize of 1 give 0.25, so 4 tiles across. Abs keeps mirrored (negative) scales
        // working.
        float tileWidth = Mathf.Abs(inner.width / scale.x) * pixelSize;
        float tileHeight = Mathf.Abs(inner.height / scale.y) * pixelSize;
        // Tiles are clamped to at least 0.01, which caps each axis at about 100 tiles.
        if (tileWidth < 0.01f || tileHeight < 0.01f)
        {
            Debug.LogWarning("The tiled sprite (" + NGUITools.GetHierarchy(base.gameObject) + ") is too small.\nConsider using a bigger one.");
            tileWidth = 0.01f;
            tileHeight = 0.01f;
        }
        // UVs are in 0 to 1 with y measured from the top; they are flipped with 1 - v when added
        // below.
        Vector2 uvMin = new Vector2(inner.xMin / mainTexture.width, inner.yMin / mainTexture.height);
        Vector2 uvMax = new Vector2(inner.xMax / mainTexture.width, inner.yMax / mainTexture.height);
        Vector2 clippedUvMax = uvMax;
        for (float y = 0f; y < 1f; y += tileHeight)
        {
            float x = 0f;
            clippedUvMax.x = uvMax.x;
            float yEnd = y + tileHeight;
            if (yEnd > 1f)
            {
                // The last row keeps only the visible share of the tile's UV height: a row
                // starting at 0.75 with a height of 0.5 keeps half.
                clippedUvMax.y = uvMin.y + (uvMax.y - uvMin.y) * (1f - y) / (yEnd - y);
                yEnd = 1f;
            }
            while (x < 1f)
            {
                float xEnd = x + tileWidth;
                if (xEnd > 1f)
                {
                    // The same clipping is done per column; clippedUvMax.x is reset to the full
                    // value at the start of each row.
                    clippedUvMax.x = uvMin.x + (uvMax.x - uvMin.x) * (1f - x) / (xEnd - x);
                    xEnd = 1f;
                }
                verts.Add(new Vector3(xEnd, -y, 0f));
                verts.Add(new Vector3(xEnd, -yEnd, 0f));
                verts.Add(new Vector3(x, -yEnd, 0f));
                verts.Add(new Vector3(x, -y, 0f));
                uvs.Add(new Vector2(clippedUvMax.x, 1f - uvMin.y));
                uvs.Add(new Vector2(clippedUvMax.x, 1f - clippedUvMax.y));
                uvs.Add(new Vector2(uvMin.x, 1f - clippedUvMax.y));
                uvs.Add(new Vector2(uvMin.x, 1f - uvMin.y));
                cols.Add(this.color);
                cols.Add(this.color);
                cols.Add(this.color);
                cols.Add(this.color);
                x += tileWidth;
            }
        }
    }
}
