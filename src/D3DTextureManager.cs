/*
 * Keeps a list of textures loaded from files, hands out list indexes as ids and draws the textures
 * through a shared sprite. Init must run first with the device and sprite. LoadTexture returns the
 * id of a file already loaded, refills a slot emptied by ReleaseTexture, or appends a new entry.
 * Entries are structs, so each change is made on a copy and written back into the list.
 */
using System;
using System.Collections;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;

namespace D3DWrapper
{
    public class D3DTextureManager
    {
        private ArrayList m_Textures;
        private Device m_Device;
        private Sprite m_Sprite;
        /// <summary>
        /// A released slot keeps its place in the list with a null texture, an empty name and a
        /// size of -1, so the ids of the other entries stay valid.
        /// </summary>
        private struct TEXTURE
        {
            public string m_FileName;
            public Texture m_Texture;
            public int m_Width;
            public int m_Height;
        }

        // singleton objects
        static readonly D3DTextureManager instance = new D3DTextureManager();
        private D3DTextureManager() { }

        public static D3DTextureManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Creates a new empty list on every call. It returns false when the device or sprite is
        /// null, but still stores them.
        /// </summary>
        public bool Init(Device device,Sprite sprite)
        {
            m_Device = device;
            m_Sprite = sprite;
            m_Textures = new ArrayList();
            if (device == null || sprite == null)
                return false;
            return true;
        }


        /// <summary>
        /// Changes to t below touch only a copy; the Clear afterwards is what empties the list,
        /// and all ids handed out become invalid.
        /// </summary>
        public void ShutDown()
        {
            for (int i = 0; i < m_Textures.Count; ++i )
            {
                TEXTURE t = (TEXTURE)m_Textures[i];
                if (t.m_Texture != null)
                {
                    t.m_Texture.Dispose();
                }
                t.m_FileName = String.Empty;
                t.m_Width = -1;
                t.m_Height = -1;
            }
            m_Textures.Clear();
        }

        /// <summary>
        /// There is no reference counting: loading the same file twice gives the same id, and
        /// releasing that id frees the texture for every holder. transColor is passed to
        /// TextureLoader as the colour key, so pixels of that colour become transparent.
        /// </summary>
        public int LoadTexture(string fileName, int transColor)
        {
            int i;
            for (i = 0; i < m_Textures.Count; ++i)
            {
                TEXTURE t = (TEXTURE)m_Textures[i];
                if (t.m_FileName == fileName)
                {
                    return i;
                }
            }
            int index = -1;
            for (int j = 0; j < m_Textures.Count; ++j )
            {
                TEXTURE t = (TEXTURE)m_Textures[j];
                if (t.m_Texture == null)
                {
                    index = j;
                    break;
                }
            }
            if (index == -1)
            {
                TEXTURE newEntry = new TEXTURE();
                newEntry.m_FileName = fileName;
                // Width and height 0 take the size from the file. It uses one mip level and the
                // managed pool, so the texture survives a device reset. The stored size is read
                // back from level 0, so it matches the surface that was actually created.
                newEntry.m_Texture = TextureLoader.FromFile(m_Device, fileName, 0, 0, 1, Usage.None, Format.Unknown, Pool.Managed, Filter.None, Filter.None, transColor);
                newEntry.m_Width = newEntry.m_Texture.GetLevelDescription(0).Width;
                newEntry.m_Height = newEntry.m_Texture.GetLevelDescription(0).Height;
                m_Textures.Add(newEntry);
                return m_Textures.Count - 1;
            }
            TEXTURE freeEntry = (TEXTURE)m_Textures[index];
            if (freeEntry.m_Texture != null)
            {
                freeEntry.m_Texture.Dispose();
                freeEntry.m_Texture = null;
            }
            freeEntry.m_FileName = fileName;
            freeEntry.m_Texture = TextureLoader.FromFile(m_Device, fileName, 0, 0, 1, Usage.None, Format.Unknown, Pool.Managed, Filter.None, Filter.None, transColor);
            freeEntry.m_Width = freeEntry.m_Texture.GetLevelDescription(0).Width;
            freeEntry.m_Height = freeEntry.m_Texture.GetLevelDescription(0).Height;
            // Writes the filled copy back into the list; without this the slot would stay empty.
            m_Textures[index] = freeEntry;
            return index;
        }

        public void ReleaseTexture(int id)
        {
            TEXTURE t = (TEXTURE)m_Textures[id];
            t.m_Texture.Dispose();
            t.m_Texture = null;
            t.m_FileName = String.Empty;
            t.m_Width = -1;
            t.m_Height = -1;
            // Writing the copy back is what marks the slot as free for the next LoadTexture.
            m_Textures[id] = t;
        }

        public int GetTextureHeight(int id)
        {
            // Returns -1 for a released id.
            TEXTURE t = (TEXTURE)m_Textures[id];
            return t.m_Height;
        }
        public int GetTextureWidth(int id)
        {
            TEXTURE t = (TEXTURE)m_Textures[id];
            return t.m_Width;
        }

        public bool Draw(int id, int x, int y, Rectangle srcRect)
        {
            if (m_Sprite == null)
            {
                return false;
            }
            // The translation places the sprite at (x, y). With a zero centre and position, the
            // top-left of srcRect lands there; for example, x 100 and y 50 draw starting at pixel
            // (100, 50).
            Matrix mat = Matrix.Identity;
            mat *= Matrix.Translation(x, y, 0.0f);
            m_Sprite.Transform = mat;
            TEXTURE t = (TEXTURE)m_Textures[id];
            // White leaves the texture colours unchanged. Sprite drawing belongs between the
            // sprite's Begin and End.
            m_Sprite.Draw(t.m_Texture, srcRect, Vector3.Empty, Vector3.Empty, Color.White);
            // Resetting the transform keeps later draws on this sprite from taking on the offset.
            m_Sprite.Transform = Matrix.Identity;

            return true;
        }
    }
}
