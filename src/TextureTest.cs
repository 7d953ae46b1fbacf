/*
 * Builds a 200 by 200 texture split into a 10 by 10 grid of 20-pixel cells and shows it as a
 * sprite on this object's SpriteRenderer. After that, every frame repaints the same texture with
 * new random cell colors. Start fills each cell with transparent or white, and Update fills each
 * with transparent or a random opaque color. The updated flag stops Update from running before
 * Start has set the sprite.
 */
using UnityEngine;

public class TextureTest : MonoBehaviour {

    public Texture2D texture2;

    public bool updated = false;
    // Use this for initialization
    void Start ()
    {
        // 手动创建纹理
        Texture2D texture = new Texture2D(200, 200, TextureFormat.RGBA32, false);
        // 创建10X10的随机色块
        Color[] colors = new Color[100];
        for (int i = 0; i < 100; i++) {
            // The integer Random.Range excludes its upper bound and returns 1 to 9, so a result of
            // 5 or less gives 5 chances in 9 that a cell is transparent.
            if (UnityEngine.Random.Range(1, 10) <= 5)
            {
                colors[i] = new Color(0, 0, 0, 0);
            }
            else
            {
                colors[i] = new Color(1, 1, 1, 1);
            }
        }
        // 将色块绘制到纹理上
        int cellIndex = 0;
        for (int y = 0; y < texture.height; ++y)
        {
            for (int x = 0; x < texture.width; ++x)
            {
                // Finds the cell from the pixel. For example x=45 and y=130 give i=6, j=2 and
                // cellIndex 62. Since 199/20 is 9, the index stays within 0 to 99.
                int i = y / 20;
                int j = x / 20;
                cellIndex = i * 10 + j;
                Color color = colors[cellIndex];
                texture.SetPixel(x, y, color);
            }
        }
        // Apply uploads the SetPixel changes to the GPU, and without it the sprite would show
        // nothing new.
        texture.Apply();

        // 以Sprite赋值给SpriteRenderer组件
        Sprite img = Sprite.Create(texture,new Rect(0,0,200,200),new Vector2(0.5f,0.5f));
        // The object must carry a SpriteRenderer.
        gameObject.GetComponent<SpriteRenderer>().sprite = img;
        updated = true;
    }
	
    // 每帧重绘纹理
	void Update () {
		if (updated)
        {
                    // 创建10X10的随机色块
            Color[] colors = new Color[100];
            for (int i = 0; i < 100; i++)
            {
                if (UnityEngine.Random.Range(1, 10) <= 5)
                {
                    colors[i] = new Color(0, 0, 0, 0);
                }
                else
                {
                    colors[i] = new Color(UnityEngine.Random.Range(0,1f), UnityEngine.Random.Range(0, 1f), UnityEngine.Random.Range(0, 1f), 1.0f);
                }
            }

            Sprite image = gameObject.GetComponent<SpriteRenderer>().sprite;
            // Writes into the texture the sprite already shows, so no new sprite is needed; the
            // Apply at the end makes the change visible.
            Texture2D texture = image.texture;

            int cellIndex = 0;
            for (int y = 0; y < texture.height; ++y)
            {
                for (int x = 0; x < texture.width; ++x)
                {
                    int i = y / 20;
                    int j = x / 20;
                    cellIndex = i * 10 + j;
                    Color color = colors[cellIndex];
                    texture.SetPixel(x, y, color);
                }
            }

            texture.Apply();
        }
	}
}
