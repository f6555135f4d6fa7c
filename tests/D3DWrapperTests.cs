/*
 * xUnit tests that drive D3DManager and D3DTextureManager through the calls a program makes, then
 * check the result by reading pixels back from the stub device's back buffer. Each test's
 * constructor creates a temporary folder and initialises both singletons on one shared panel.
 * Dispose shuts the texture cache down and deletes the folder, so each test starts with an empty
 * cache. Pictures are written as PNG files by SavePicture and loaded back with magenta as the
 * colour key.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

// Both managers are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace D3DWrapper.Tests
{
    /// <summary>
    /// Joins the library as a program does; results are read from the stand-in's back buffer.
    /// </summary>
    public class D3DWrapperTests : IDisposable
    {
        // Init keeps the first device, and with it the window, so every test shares one panel.
        private static readonly Panel s_Panel = new Panel { Width = 64, Height = 48 };
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder and
        /// its files never meet those of another test.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public D3DWrapperTests()
        {
            Directory.CreateDirectory(m_Folder);
            // A repeated Init still returns true and keeps the first device, as
            // InitSetsDeviceAndSpriteAndKeepsTheDevice checks, so calling it before every test is
            // harmless.
            Assert.True(D3DManager.Instance.Init(s_Panel));
            Assert.True(D3DTextureManager.Instance.Init(D3DManager.Instance.Device, D3DManager.Instance.Sprite));
        }

        public void Dispose()
        {
            D3DTextureManager.Instance.ShutDown();
            Directory.Delete(m_Folder, true);
        }

        private static Color Pixel(int x, int y)
        {
            return D3DManager.Instance.Device.BackBuffer.GetPixel(x, y);
        }

        private static void AssertPixel(Color expected, int x, int y)
        {
            Assert.Equal(expected.ToArgb(), Pixel(x, y).ToArgb());
        }

        /// <summary>
        /// A blue picture whose pixel at 1,1 is magenta, the colour key.
        /// </summary>
        private string SavePicture(string name, int width, int height)
        {
            string file = Path.Combine(m_Folder, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Blue);
                }
                bitmap.SetPixel(1, 1, Color.Magenta);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void InitSetsDeviceAndSpriteAndKeepsTheDevice()
        {
            Microsoft.DirectX.Direct3D.Device device = D3DManager.Instance.Device;
            Assert.NotNull(device);
            Assert.NotNull(D3DManager.Instance.Sprite);
            // A second Init on the same panel must return true yet hand back the very same Device
            // object.
            Assert.True(D3DManager.Instance.Init(s_Panel));
            Assert.Same(device, D3DManager.Instance.Device);
        }

        [Fact]
        public void FrameClearsTheBackBuffer()
        {
            D3DManager manager = D3DManager.Instance;
            Assert.True(manager.Clear(s_Panel, 10, 20, 30));
            Assert.True(manager.DeviceBegin());
            Assert.True(manager.DeviceEnd());
            Assert.True(manager.Present(s_Panel));
            Bitmap backBuffer = manager.Device.BackBuffer;
            AssertPixel(Color.FromArgb(10, 20, 30), 0, 0);
            // Checking the opposite corner as well shows that the clear covered the whole back
            // buffer, not just its origin.
            AssertPixel(Color.FromArgb(10, 20, 30), backBuffer.Width - 1, backBuffer.Height - 1);
        }

        [Fact]
        public void ResizeRebuildsTheBackBufferAtTheNewSize()
        {
            // This changes the shared panel for later tests too; their checked pixels all lie
            // inside the first 64 by 48 size, so they pass at either size.
            s_Panel.Size = new Size(96, 72);
            D3DManager.Instance.Resize(s_Panel);
            Assert.True(D3DManager.Instance.Clear(s_Panel, 200, 100, 0));
            Assert.Equal(new Size(96, 72), D3DManager.Instance.Device.BackBuffer.Size);
            // 95,71 is the last pixel of the 96 by 72 buffer, so a clear at the old size would
            // have missed it.
            AssertPixel(Color.FromArgb(200, 100, 0), 95, 71);
        }

        [Fact]
        public void LinesAndRectangles()
        {
            D3DManager manager = D3DManager.Instance;
            manager.Clear(s_Panel, 0, 0, 0);
            Assert.True(manager.LineBegin());
            Assert.True(manager.DrawLine(5, 10, 30, 10, 255, 0, 0));
            AssertPixel(Color.Red, 15, 10);

            // With false, a 10 by 10 rectangle at 40,5 covers pixels 40 to 49 and 5 to 14: its
            // corners are green and the pixels just beyond, 50,15 and 39,4, stay black.
            Assert.True(manager.DrawRectangle(new Rectangle(40, 5, 10, 10), 0, 255, 0, false));
            AssertPixel(Color.Lime, 40, 5);
            AssertPixel(Color.Lime, 49, 14);
            AssertPixel(Color.Black, 50, 15);
            AssertPixel(Color.Black, 39, 4);

            // With true, the right edge lands at x 25, which is X plus Width, one pixel further
            // out than with false. The top edge is at y 20, while the inside pixel 15,30 stays
            // black.
            Assert.True(manager.DrawRectangle(new Rectangle(5, 20, 20, 20), 0, 0, 255, true));
            AssertPixel(Color.Blue, 15, 20);
            AssertPixel(Color.Blue, 25, 30);
            AssertPixel(Color.Black, 15, 30);
            Assert.True(manager.LineEnd());
        }

        [Fact]
        public void TextureCacheHandsOutAndReusesIds()
        {
            D3DTextureManager textures = D3DTextureManager.Instance;
            string first = SavePicture("first.png", 3, 2);
            string second = SavePicture("second.png", 4, 5);
            int id = textures.LoadTexture(first, Color.Magenta.ToArgb());
            int secondId = textures.LoadTexture(second, Color.Magenta.ToArgb());
            Assert.NotEqual(id, secondId);
            // Loading a file that is already cached returns its existing id rather than a new one.
            Assert.Equal(id, textures.LoadTexture(first, Color.Magenta.ToArgb()));
            Assert.Equal(3, textures.GetTextureWidth(id));
            Assert.Equal(2, textures.GetTextureHeight(id));

            textures.ReleaseTexture(id);
            // A released id reports -1 for both width and height.
            Assert.Equal(-1, textures.GetTextureWidth(id));
            Assert.Equal(-1, textures.GetTextureHeight(id));
            // The freed id is handed out again to the next new file, and its size is now that
            // file's 2 by 2.
            Assert.Equal(id, textures.LoadTexture(SavePicture("third.png", 2, 2), Color.Magenta.ToArgb()));
            Assert.Equal(2, textures.GetTextureWidth(id));

            textures.ShutDown();
            // ShutDown empties the cache, so the next load starts again at id 0.
            Assert.Equal(0, textures.LoadTexture(second, Color.Magenta.ToArgb()));
        }

        [Fact]
        public void DrawPutsTheTextureAtItsPlaceAndKeysOutItsColour()
        {
            D3DManager.Instance.Clear(s_Panel, 0, 255, 0);
            int id = D3DTextureManager.Instance.LoadTexture(SavePicture("picture.png", 4, 3), Color.Magenta.ToArgb());
            Assert.True(D3DManager.Instance.SpriteBegin());
            Assert.True(D3DTextureManager.Instance.Draw(id, 10, 20, new Rectangle(0, 0, 4, 3)));
            Assert.True(D3DManager.Instance.SpriteEnd());
            // The 4 by 3 picture drawn at 10,20 covers 10 to 13 and 20 to 22. Its blue corners
            // land there, and its keyed pixel 1,1 lands at 11,21, where the green clear colour
            // shows through. 14,23, just outside, stays green.
            AssertPixel(Color.Blue, 10, 20);
            AssertPixel(Color.Blue, 13, 22);
            AssertPixel(Color.Lime, 11, 21);
            AssertPixel(Color.Lime, 14, 23);
        }

        [Fact]
        public void TextureManagerWithoutDeviceOrSpriteRefuses()
        {
            // Each null argument alone makes Init return false. Draw of id 0, which nothing in
            // this test loaded, returns false as well.
            Assert.False(D3DTextureManager.Instance.Init(null, D3DManager.Instance.Sprite));
            Assert.False(D3DTextureManager.Instance.Init(D3DManager.Instance.Device, null));
            Assert.False(D3DTextureManager.Instance.Draw(0, 0, 0, new Rectangle(0, 0, 1, 1)));
        }
    }
}
