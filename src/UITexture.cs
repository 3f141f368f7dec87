/*
 * NGUI widget that draws its whole main texture as one quad tinted by the widget colour.
 * keepMaterial always returns true.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Texture"), ExecuteInEditMode]
public class UITexture : UIWidget
{
    public override bool keepMaterial
    {
        get
        {
            return true;
        }
    }
    public override void MakePixelPerfect()
    {
        // Pixel perfect means one local unit per texel: a 256×128 texture gives a scale of (256,
        // 128, 1). Base adjustment runs afterwards.
        Texture mainTexture = this.mainTexture;
        if (mainTexture != null)
        {
            Vector3 localScale = this.cachedTransform.localScale;
            localScale.x = mainTexture.width;
            localScale.y = mainTexture.height;
            localScale.z = 1f;
            this.cachedTransform.localScale = localScale;
        }
        base.MakePixelPerfect();
    }
    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
    {
        // The unit quad runs right and down from the widget origin, and the UVs map the full
        // texture with v = 1 at the top-left corner.
        verts.Add(new Vector3(1f, 0f, 0f));
        verts.Add(new Vector3(1f, -1f, 0f));
        verts.Add(new Vector3(0f, -1f, 0f));
        verts.Add(new Vector3(0f, 0f, 0f));
        uvs.Add(Vector2.one);
        uvs.Add(new Vector2(1f, 0f));
        uvs.Add(Vector2.zero);
        uvs.Add(new Vector2(0f, 1f));
        cols.Add(this.color);
        cols.Add(this.color);
        cols.Add(this.color);
        cols.Add(this.color);
    }
}
