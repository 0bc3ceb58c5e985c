// Stand-in for Unity's textures, sprites and text meshes (host engine, not rebuilt): a real pixel array, nothing drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width => m_Width;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            pixels = new Color[width * height];
        }

        /// <summary>Row by row from the bottom-left corner of the block, as in Unity.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * m_Width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply() { }
    }

    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        /// <summary>The sprite's area on its texture (the same as rect: no packing).</summary>
        public Rect textureRect => m_Rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class TextMesh : Component { }
}
