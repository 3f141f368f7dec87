using UnityEngine;

[ExecuteInEditMode, AddComponentMenu("NGUI/UI/Sprite (Tiled)")]
public class UITiledSprite : UISlicedSprite
{
    /// <summary>
    /// Only rounds position and scale to whole units and keeps the current size, because the tiles
    /// repeat to fill whatever scale is set.
    /// </summary>
    public override void MakePixelPerfect()
    {
        Vector3 localPosition = this.cachedTransform.localPosition;
        localPosition.x = (float)Mathf.RoundToInt(localPosition.x);
        localPosition.y = (float)Mathf.RoundToInt(localPosition.y);
        localPosition.z = (float)Mathf.RoundToInt(localPosition.z);
        this.cachedTransform.localPosition = localPosition;
        Vector3 localScale = this.cachedTransform.localScale;
        localScale.x = (float)Mathf.RoundToInt(localScale.x);
        localScale.y = (float)Mathf.RoundToInt(localScale.y);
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
        Rect mInner = this.mInner;
        if (this.atlas.coordinates == UIAtlas.Coordinates.TexCoords)
        {
            mInner = NGUIMath.ConvertToPixels(mInner, mainTexture.width, mainTexture.height, true);
        }
        Vector2 vector = this.cachedTransform.localScale;
        float pixelSize = this.atlas.pixelSize;
        // Tile size is a fraction of the unit quad. A 32-pixel inner rect on a widget 128 wide
        // with pixelSize 1 gives 0.25, which is four tiles across.
        float num = Mathf.Abs(mInner.width / vector.x) * pixelSize;
        float num2 = Mathf.Abs(mInner.height / vector.y) * pixelSize;
        // Without this floor a tiny tile would make the loops emit a huge number of quads. At 0.01
        // there are about 100 tiles per axis.
        if (num < 0.01f || num2 < 0.01f)
        {
            Debug.LogWarning("The tiled sprite (" + NGUITools.GetHierarchy(base.gameObject) + ") is too small.\nConsider using a bigger one.");
            num = 0.01f;
            num2 = 0.01f;
        }
        Vector2 vector2 = new Vector2(mInner.xMin / (float)mainTexture.width, mInner.yMin / (float)mainTexture.height);
        Vector2 vector3 = new Vector2(mInner.xMax / (float)mainTexture.width, mInner.yMax / (float)mainTexture.height);
        Vector2 vector4 = vector3;
        // Rows step down by the tile height. The last row is clipped at 1 and its V range is cut
        // by the same share, so that tile is cropped rather than squashed.
        for (float num3 = 0f; num3 < 1f; num3 += num2)
        {
            float num4 = 0f;
            // U is reset every row because only the last column narrows it.
            vector4.x = vector3.x;
            float num5 = num3 + num2;
            if (num5 > 1f)
            {
                vector4.y = vector2.y + (vector3.y - vector2.y) * (1f - num3) / (num5 - num3);
                num5 = 1f;
            }
            while (num4 < 1f)
            {
                float num6 = num4 + num;
                if (num6 > 1f)
                {
                    vector4.x = vector2.x + (vector3.x - vector2.x) * (1f - num4) / (num6 - num4);
                    num6 = 1f;
                }
                verts.Add(new Vector3(num6, -num3, 0f));
                verts.Add(new Vector3(num6, -num5, 0f));
                verts.Add(new Vector3(num4, -num5, 0f));
                verts.Add(new Vector3(num4, -num3, 0f));
                // V is stored as 1 minus the value, which flips the inner rect's vertical axis
                // into texture space.
                uvs.Add(new Vector2(vector4.x, 1f - vector2.y));
                uvs.Add(new Vector2(vector4.x, 1f - vector4.y));
                uvs.Add(new Vector2(vector2.x, 1f - vector4.y));
                uvs.Add(new Vector2(vector2.x, 1f - vector2.y));
                cols.Add(this.color);
                cols.Add(this.color);
                cols.Add(this.color);
                cols.Add(this.color);
                num4 += num;
            }
        }
    }
}
